/*
 * A read-only consent store backed by configuration. It reports consent whenever the
 * ConsentToStarterMode setting is on and rejects any attempt to create or delete a consent.
 */
using System;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Configuration;

namespace GalviZa.Manager.BusinessLogic.Features.StarterMode
{
    public class StarterModeConsentSettingsStore : IStarterModeConsentStore
    {
        private IAdminUIConfiguration adminUiConfiguration;
        private TimeProvider timeProvider;

        public StarterModeConsentSettingsStore(IAdminUIConfiguration adminUiConfiguration, TimeProvider timeProvider)
        {
            this.adminUiConfiguration = adminUiConfiguration ?? throw new ArgumentNullException(nameof(adminUiConfiguration));
            this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
        }

        /// <summary>
        /// Callers can use this to avoid CreateConsent and DeleteConsent, which always throw here.
        /// </summary>
        public bool IsReadOnly => true;

        public Task<StarterModeConsentModel> GetValidConsent()
        {
            StarterModeConsentModel result = null;

            if (adminUiConfiguration.ConsentToStarterMode)
            {
                result = new StarterModeConsentModel();
                // This is a fixed marker id, since no user is linked to consent that comes from
                // settings.
                result.Id = "settings-consent-exists";
                // The consent date is the time of the call, so it changes on every read.
                result.DateOfConsent = timeProvider.GetUtcNow().DateTime;
            }

            return Task.FromResult(result);
        }

        public Task CreateConsent()
        {
            throw new NotSupportedException(nameof(CreateConsent) + " is not supported when using " + nameof(StarterModeConsentSettingsStore));
        }

        public Task DeleteConsent()
        {
            throw new NotSupportedException(nameof(DeleteConsent) + " is not supported when using " + nameof(StarterModeConsentSettingsStore));
        }
    }
}
