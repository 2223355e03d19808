using System.Collections.Generic;

namespace GalviZa.Manager.Models
{
    /// <summary>
    /// What the console sends to create an identity resource.
    /// </summary>
    public class CreateIdentityResourceDto
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public List<string> AllowedClaims { get; set; }
    }
}
