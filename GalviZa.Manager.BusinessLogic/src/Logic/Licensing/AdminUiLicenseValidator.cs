using System;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Features.StarterMode;
using GalviZa.Manager.BusinessLogic.License;

namespace GalviZa.Manager.BusinessLogic.Logic.Licensing
{
    /// <summary>
    /// Checks licence keys against the public certificate embedded in this assembly. A missing or
    /// invalid key throws InvalidLicenseException at once (before a task is returned), so callers
    /// that do not await the call still see the refusal.
    /// </summary>
    public class AdminUiLicenseValidator : IAdminUiLicenseValidator
    {
        private static readonly ILicenseHandler Handler = new CachingLicenseHandler();

        private readonly IStarterModeConsentStore consentStore;

        public AdminUiLicenseValidator(IStarterModeConsentStore consentStore)
        {
            this.consentStore = consentStore ?? throw new ArgumentNullException(nameof(consentStore));
        }

        public Task<AdminUiLicenseData> VerifyLicenseKey(string licenseKey)
        {
            if (string.IsNullOrWhiteSpace(licenseKey))
            {
                throw new InvalidLicenseException("No license key is configured");
            }

            var license = Handler.ValidateAdminUI(licenseKey);

            return Task.FromResult(new AdminUiLicenseData
            {
                LicenseType = license.LicenseType?.ToString(),
                AuthorityURL = license.AuthorityURL,
                ExpiryDate = license.ExpiryDate,
                IsInGracePeriod = license.IsInGracePeriod,
                GracePeriodExpiry = license.ExpiryDate?.AddMonths(LicenseConstants.GracePeriodMonths),
                MaxUsers = license.MaxUsers,
                MaxClients = license.MaxClients
            });
        }

        public async Task<bool> IsStarterModeConsentGiven()
        {
            return await consentStore.GetValidConsent() != null;
        }
    }
}
