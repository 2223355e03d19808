/*
 * Stores starter mode consent as JSON under one configuration key, recording which admin user
 * agreed. CreateConsent reads the caller's claims, requires the administrator role and a user that
 * still exists, then serializes the user's details with the current UTC time. GetValidConsent
 * deserializes that entry and returns it only while the recorded user can still be found and is
 * neither deleted nor blocked. CheckUserExistsOrThrowError is the shared check that both paths
 * use.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Repository;
using Microsoft.AspNetCore.Http;
using System.Linq;
using Cydetra.CustomIdentity.Interfaces;
using Cydetra.CustomIdentity.Exceptions;

namespace GalviZa.Manager.BusinessLogic.Features.StarterMode
{
    public class StarterModeConsentPersistedStore : IStarterModeConsentStore
    {
        /// <summary>
        /// All three operations read, write or delete this single configuration entry, so at most
        /// one consent is kept.
        /// </summary>
        private const string StarterModeKey = "starterModeConsent";
        private readonly IAdminUIConfigurationRepository configurationRepository;
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly ISSOUserStore userStore;
        private readonly TimeProvider timeProvider;


        public StarterModeConsentPersistedStore(IAdminUIConfigurationRepository configurationRepository, IHttpContextAccessor httpContextAccessor, ISSOStoreFactory storeFactory, TimeProvider timeProvider)
        {
            ArgumentNullException.ThrowIfNull(storeFactory, nameof(storeFactory));
            this.configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
            this.timeProvider = timeProvider ??  throw new ArgumentNullException(nameof(timeProvider));

            // The user store is created once here and reused for every lookup by this instance.
            userStore = storeFactory.CreateUserStore();
        }

        public bool IsReadOnly => false;

        public async Task<StarterModeConsentModel> GetValidConsent()
        {
            var configEntry = await configurationRepository.GetValue(StarterModeKey);
            // If the entry is missing or blank, there is no consent.
            if (configEntry == null || string.IsNullOrWhiteSpace(configEntry.Value))
            {
                return null;
            }

            var starterModeConsent = JsonSerializer.Deserialize<StarterModeConsentModel>(configEntry.Value, JsonOptions.DeSerializerOptions);

            // check that user exists
            try
            {
                // Any failure, such as the user being absent, deleted or blocked, or a missing Id,
                // turns into null, so a consent becomes invalid once its user does.
                await CheckUserExistsOrThrowError(starterModeConsent.Id);
                return starterModeConsent;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task CreateConsent()
        {
            // If there is no HTTP context or the user has no claims, this throws
            // UserClaimsNullException before the role check.
            var claims = httpContextAccessor.HttpContext?.User.Claims?.ToArray();

            if (claims == null || !claims.Any())
            {
                throw new UserClaimsNullException();
            }

            // assert that admin user
            var role = claims.FirstOrDefault(claim => claim != null && claim.Type == "role" && claim.Value == "AdminUI Administrator");
            // Only a claim of type "role" with the exact value "AdminUI Administrator" passes; any
            // other caller gets NonAdminUserException.
            if (role == null)
            {
                 throw new NonAdminUserException();
            }

            // A missing "sub" claim leaves userId null, which the check below rejects with
            // ArgumentNullException.
            var userId = claims.FirstOrDefault(claim => claim.Type == "sub")?.Value;

            // assert user exists
            var adminUser = await CheckUserExistsOrThrowError(userId);
            
            // The names and email are copied from the stored user record, not from the claims.
            var starterModeConsent = new StarterModeConsentModel { Id = userId, UserName=adminUser.UserName, FirstName= adminUser.FirstName, LastName= adminUser.LastName, Email= adminUser.Email, DateOfConsent = timeProvider.GetUtcNow().DateTime };
            var serializedConsent = JsonSerializer.Serialize(starterModeConsent, JsonOptions.SerializerOptions);

            // This overwrites any earlier consent, because the key is fixed.
            await configurationRepository.SetValue(StarterModeKey, serializedConsent);
        }

        public async Task DeleteConsent()
        {
            await configurationRepository.DeleteEntry(StarterModeKey);
        }

        /// <summary>
        /// Checks are made in order: a blank id, then a missing user or one whose Id differs from
        /// the one requested, then deleted, then blocked. The first failure throws.
        /// </summary>
        private async Task<ISSOUser> CheckUserExistsOrThrowError(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            var user = await userStore.FindUserById(id);
            if (user == null || user.Id != id)
            {
                throw new UserNotFoundException();
            }

            if (user.IsDeleted)
            {
                throw new UserIsMarkedAsDeletedException();
            }

            if (user.IsBlocked)
            {
                throw new UserIsMarkedAsBlockedException();
            }

            return user;
        }
    }
}
