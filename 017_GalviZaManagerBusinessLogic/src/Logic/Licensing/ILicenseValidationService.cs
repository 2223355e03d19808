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
