using System.Collections.Generic;

namespace GalviZa.Manager.Models
{
    /// <summary>
    /// A scope as the console's API sends and receives it.
    /// </summary>
    public class ScopeDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool Required { get; set; }
        public bool Emphasize { get; set; }
        public bool ShowInDiscoveryDocument { get; set; }
        /// <summary>
        /// UserClaims and Properties have no initializer, so they stay null until set. Readers must
        /// allow for null lists.
        /// </summary>
        public List<string> UserClaims { get; set; }
        public List<PropertyDto> Properties { get; set; }
        public bool IsFinalInstanceOnResource { get; set; }
    }
}
