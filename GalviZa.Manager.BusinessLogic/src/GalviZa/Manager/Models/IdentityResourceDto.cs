using System.Collections.Generic;

namespace GalviZa.Manager.Models
{
    /// <summary>
    /// An identity resource as the console's API sends and receives it.
    /// </summary>
    public class IdentityResourceDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public bool Required { get; set; }
        public bool Emphasize { get; set; }
        public bool ShowInDiscoveryDocument { get; set; }
        /// <summary>
        /// Claim types are named by plain strings; Properties reuse the same PropertyDto pairs as
        /// ClientDto.
        /// </summary>
        public List<string> AllowedClaims { get; set; }
        public bool NonEditable { get; set; }
        public List<PropertyDto> Properties { get; set; }
    }
}
