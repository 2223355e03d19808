using System;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Interfaces;

namespace GalviZa.Manager.BusinessLogic.Logic.Licensing
{
    /// <summary>
    /// The licence in force, with what is left of its quotas. Without a valid licence it is the
    /// starter mode's (LicenseType "Starter" and the starter limits).
    /// </summary>
    public class LicenseDataResult : IAuthorizationResource
    {
        public string LicenseType { get; set; }
        public string AuthorityURL { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public bool IsInGracePeriod { get; set; }
        public DateTime? GracePeriodExpiry { get; set; }
        public int? MaxUsers { get; set; }
        public int? MaxClients { get; set; }
        public int? UserQuotaRemaining { get; set; }
        public int? ClientQuotaRemaining { get; set; }

        public string ResourceType => AuthorizationResourceTypes.LicenseData;
        public string ResourceIdentifier => LicenseType;
    }
}
