using System;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Features.StarterMode;
using GalviZa.Manager.BusinessLogic.License;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Cydetra.CustomIdentity.Interfaces;

namespace GalviZa.Manager.BusinessLogic.Logic.Licensing
{
    /// <summary>
    /// The licence in force and its quotas. The configured key is verified once and the result is
    /// cached until RemoveFromCache. Without a key, or with a key that does not verify, the console
    /// runs in starter mode with the starter limits.
    /// </summary>
    public class LicenseValidationService : ILicenseValidationService
    {
        /// <summary>
        /// Reported as LicenseType when no licence verified.
        /// </summary>
        internal const string StarterLicenseType = "Starter";
        private const string CacheKey = "AdminUiLicenseData";

        private readonly IAdminUiLicenseValidator validator;
        private readonly IAdminUIConfiguration configuration;
        private readonly ISSOStoreFactory storeFactory;
        private readonly IClientQuotaService clientQuotaService;
        private readonly IMemoryCache cache;
        private readonly ILogger<LicenseValidationService> logger;

        public LicenseValidationService(IAdminUiLicenseValidator validator, IAdminUIConfiguration configuration, ISSOStoreFactory storeFactory,
            IClientQuotaService clientQuotaService, IMemoryCache cache, ILogger<LicenseValidationService> logger)
        {
            this.validator = validator ?? throw new ArgumentNullException(nameof(validator));
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.storeFactory = storeFactory ?? throw new ArgumentNullException(nameof(storeFactory));
            this.clientQuotaService = clientQuotaService ?? throw new ArgumentNullException(nameof(clientQuotaService));
            this.cache = cache ?? throw new ArgumentNullException(nameof(cache));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// A missing key counts as invalid here, because the validator throws on it.
        /// </summary>
        public async Task<ValidateLicenseResult> IsValidLicense()
        {
            try
            {
                await validator.VerifyLicenseKey(configuration.LicenseKey);
                return new ValidateLicenseResult { IsValid = true };
            }
            catch (InvalidLicenseException e)
            {
                return new ValidateLicenseResult { IsValid = false, Message = e.Message };
            }
        }

        public async Task<bool> IsWithinUserQuota(bool isAddingUser)
        {
            var license = await GetLicenseData();
            // No remaining count means no user limit, so every request passes.
            if (license.UserQuotaRemaining is not int remaining) return true;

            // With 5 users allowed and 5 present, remaining is 0: an add is refused but the plain
            // check passes.
            return isAddingUser ? remaining > 0 : remaining >= 0;
        }

        public async Task<bool> IsWithinClientQuota(int numBeingAdded = 0)
        {
            var license = await GetLicenseData();
            // The limit is evaluated again with the clients being added rather than reusing
            // ClientQuotaRemaining; a result of exactly 0 still passes.
            if (license.MaxClients is not int maxClients) return true;

            return await clientQuotaService.GetClientQuotaRemaining(maxClients, numBeingAdded) >= 0;
        }

        public void RemoveFromCache()
        {
            // Only the licence is cached; user and client counts are read afresh on every
            // GetLicenseData call.
            cache.Remove(CacheKey);
        }

        public async Task<LicenseDataResult> GetLicenseData()
        {
            var license = await GetLicense();

            var result = new LicenseDataResult
            {
                LicenseType = license?.LicenseType ?? StarterLicenseType,
                AuthorityURL = license?.AuthorityURL,
                ExpiryDate = license?.ExpiryDate,
                IsInGracePeriod = license?.IsInGracePeriod ?? false,
                GracePeriodExpiry = license?.IsInGracePeriod == true ? license.GracePeriodExpiry : null,
                MaxUsers = license is null ? StarterModeLimitations.Users : license.MaxUsers,
                MaxClients = license is null ? StarterModeLimitations.Clients : license.MaxClients
            };

            // Counts users from the store on each call, so the quota reflects users added since
            // the licence was cached.
            if (result.MaxUsers is int maxUsers)
            {
                result.UserQuotaRemaining = maxUsers - await storeFactory.CreateUserStore().GetUsersCount();
            }

            if (result.MaxClients is int maxClients)
            {
                result.ClientQuotaRemaining = await clientQuotaService.GetClientQuotaRemaining(maxClients);
            }

            return result;
        }

        public async Task<bool> IsDemoExpired()
        {
            return (await GetLicenseData()).IsDemoExpired();
        }

        public async Task<bool> IsStarterMode()
        {
            return (await GetLicenseData()).IsStarterMode();
        }

        /// <summary>
        /// A verified licence that names no production edition (non-production, demo, or no type).
        /// </summary>
        public bool IsUnEditionLicensed(bool allowGracePeriod)
        {
            return IsLicensed(allowGracePeriod, license => license.LicenseType != nameof(LicenseType.Production));
        }

        public bool IsProLicensed(bool allowGracePeriod)
        {
            return IsLicensed(allowGracePeriod, license => license.LicenseType == nameof(LicenseType.Production));
        }

        /// <summary>
        /// A production licence with neither a user nor a client limit, outside any grace period.
        /// </summary>
        public bool IsEnterpriseLicensed()
        {
            return IsLicensed(false, license => license.LicenseType == nameof(LicenseType.Production)
                && license.MaxUsers is null && license.MaxClients is null);
        }

        private bool IsLicensed(bool allowGracePeriod, Func<AdminUiLicenseData, bool> edition)
        {
            // The validator answers at once (no I/O), so waiting on it here does not block.
            var license = GetLicense().GetAwaiter().GetResult();
            // The null check comes first, so edition never receives a null licence and starter
            // mode is never licensed.
            return license != null && (allowGracePeriod || !license.IsInGracePeriod) && edition(license);
        }

        /// <summary>
        /// The verified licence, or null (starter mode) when there is no valid key.
        /// </summary>
        private async Task<AdminUiLicenseData> GetLicense()
        {
            if (cache.TryGetValue(CacheKey, out AdminUiLicenseData cached))
            {
                return cached;
            }

            AdminUiLicenseData license = null;
            // A blank key skips the validator, so only a key that fails verification logs a
            // warning.
            if (!string.IsNullOrWhiteSpace(configuration.LicenseKey))
            {
                try
                {
                    license = await validator.VerifyLicenseKey(configuration.LicenseKey);
                }
                catch (InvalidLicenseException e)
                {
                    // Only InvalidLicenseException is caught; any other failure propagates and
                    // nothing is cached.
                    logger.LogWarning("The license key is not valid, running in starter mode: {Reason}", e.Message);
                }
            }

            // A null starter result is cached as well, so a missing or rejected key is not checked
            // again, nor the warning repeated, on later calls.
            cache.Set(CacheKey, license);
            return license;
        }
    }
}
