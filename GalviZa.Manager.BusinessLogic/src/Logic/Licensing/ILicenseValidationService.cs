using GalviZa.Manager.BusinessLogic.License;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Licensing
{
    public interface ILicenseValidationService
    {
        Task<ValidateLicenseResult> IsValidLicense();

        Task<bool> IsWithinUserQuota(bool isAddingUser);
        /// <summary>
        /// numBeingAdded defaults to 0, like clientsBeingAdded in IClientQuotaService.
        /// </summary>
        Task<bool> IsWithinClientQuota(int numBeingAdded = 0);

        void RemoveFromCache();

        Task<LicenseDataResult> GetLicenseData();
        Task<bool> IsDemoExpired();

        Task<bool> IsStarterMode();

        /// <summary>
        /// The edition checks: each needs a verified licence key, so in starter mode all three are
        /// false. allowGracePeriod lets an expired licence still in its grace period count.
        /// </summary>
        bool IsUnEditionLicensed(bool allowGracePeriod);
        bool IsProLicensed(bool allowGracePeriod);
        bool IsEnterpriseLicensed();
    }

    public static class LicensingConstants
    {
        /// <summary>
        /// Aliases LicenseConstants.LegacyIssueDate, so changing that constant changes this one
        /// too.
        /// </summary>
        internal const string DefaultBuildDate = LicenseConstants.LegacyIssueDate;
        internal const LicenseAudience Audience = LicenseAudience.AdminUI;
    }
}
