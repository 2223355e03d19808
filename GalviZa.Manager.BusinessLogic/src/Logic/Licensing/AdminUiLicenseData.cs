using System;

namespace GalviZa.Manager.BusinessLogic.Logic.Licensing
{
    /// <summary>
    /// What a verified licence key grants.
    /// </summary>
    public class AdminUiLicenseData
    {
        public string LicenseType { get; set; }
        public string AuthorityURL { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public bool IsInGracePeriod { get; set; }
        public DateTime? GracePeriodExpiry { get; set; }
        /// <summary>
        /// A null limit means no limit: the quota checks pass and no remaining count is computed.
        /// </summary>
        public int? MaxUsers { get; set; }
        public int? MaxClients { get; set; }
    }
}
