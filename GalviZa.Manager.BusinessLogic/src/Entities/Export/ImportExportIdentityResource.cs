using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Entities.Export
{
    /// <summary>
    /// An identity resource as exported and imported.
    /// </summary>
    public class ImportExportIdentityResource
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public bool Required { get; set; }
        public bool Emphasize { get; set; }
        public bool ShowInDiscoveryDocument { get; set; }
        public bool NonEditable { get; set; }
        /// <summary>
        /// AllowedClaims and Properties start null, unlike the section lists on ImportExportModel,
        /// so readers must allow for a missing collection.
        /// </summary>
        public List<string> AllowedClaims { get; set; }
        public Dictionary<string, string> Properties { get; set; }
    }
}
