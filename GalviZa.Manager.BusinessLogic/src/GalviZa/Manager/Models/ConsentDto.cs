using System;
using System.Collections.Generic;

namespace GalviZa.Manager.Models
{
    /// <summary>
    /// A consent that a user gave to a client, with the scopes it covers.
    /// </summary>
    public class ConsentDto
    {
        public string ClientId { get; set; }
        public string ClientName { get; set; }
        public string ClientUrl { get; set; }
        public string ClientLogoUrl { get; set; }
        public string ClientDescription { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Expires { get; set; }
        public List<string> Scopes { get; set; }
    }
}
