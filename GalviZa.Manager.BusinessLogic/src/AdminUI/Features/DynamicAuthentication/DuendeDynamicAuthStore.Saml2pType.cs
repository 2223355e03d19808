/*
 * Stores dynamic authentication providers through a unit of work, turning models into Duende
 * IdentityProvider entities and back with the injected mapper. Each method opens its own unit of
 * work and disposes it on return, and writes persist only when Commit runs after the repository
 * call. Add and Update read the provider back with GetByScheme after committing. Callers therefore
 * get what the mapper produces from the stored row, with an OIDC secret masked, not the model they
 * passed in. Mapping and repository errors in writes are rethrown as feature-specific failure
 * exceptions that carry only the original message.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Duende.IdentityServer.EntityFramework.Entities;
using IdentityServerIdentityProvider = Duende.IdentityServer.EntityFramework.Entities.IdentityProvider;

namespace AdminUI.Features.DynamicAuthentication
{
    public class DuendeDynamicAuthStore : IDynamicAuthStore
    {
        private readonly IUnitOfWorkFactory unitOfWorkFactory;
        private readonly IDynamicAuthServiceMapper<IdentityServerIdentityProvider> serviceMapper;

        public DuendeDynamicAuthStore(IUnitOfWorkFactory unitOfWorkFactory, IDynamicAuthServiceMapper<IdentityServerIdentityProvider> serviceMapper)
        {
            // Both dependencies are checked at construction, so later methods use them without
            // null checks.
            this.unitOfWorkFactory = unitOfWorkFactory ?? throw new ArgumentNullException(nameof(unitOfWorkFactory));
            this.serviceMapper = serviceMapper ?? throw new ArgumentNullException(nameof(serviceMapper));
        }


        public async Task<(int totalCount, IEnumerable<DynamicAuthenticationModel>)> Get(Pagination pagination, string? scheme, string? filters = null)
        {
            using var uow = unitOfWorkFactory.Create();

            // The total count comes from the repository and describes the whole filtered set, not
            // just the returned page.
            var (_totalCount, dynamicAuthModels) = await uow.IdentityProvidersRepository.Get(pagination, scheme, filters);
            // This query is deferred, so each entity is mapped only when the caller enumerates the
            // result, and again on each enumeration.
            var result =
                from idp in dynamicAuthModels
                select serviceMapper.ToDynamicAuthModel(idp);

            return (_totalCount, result);
        }

        public async Task<DynamicAuthenticationModel?> GetByScheme(string scheme)
        {
            // A blank scheme is rejected up front instead of being sent to the repository.
            if (string.IsNullOrWhiteSpace(scheme)) throw new ArgumentNullException(nameof(scheme));

            using var uow = unitOfWorkFactory.Create();

            var identityProvider = await uow.IdentityProvidersRepository.GetByScheme(scheme);
            return identityProvider == null ? null : serviceMapper.ToDynamicAuthModel(identityProvider);
        }

        public async Task<DynamicAuthenticationModel> Add(DynamicAuthenticationModel dynamicAuthModel)
        {
            if (dynamicAuthModel == null) throw new ArgumentNullException(nameof(dynamicAuthModel));

            using var uow = unitOfWorkFactory.Create();

            if (dynamicAuthModel.Type == DynamicAuthenticationType.SAML2P)
            {
                // SAML providers get service provider paths derived from the scheme, e.g. scheme
                // "corp" gives "/federation/corp/metadata" and "/federation/corp/signout-saml",
                // overwriting whatever the caller sent.
                dynamicAuthModel.SamlOptions.SpMetadataAddress = $"/federation/{dynamicAuthModel.Scheme}/metadata";
                dynamicAuthModel.SamlOptions.SignedOutCallbackPath = $"/federation/{dynamicAuthModel.Scheme}/signout-saml";
            }

            try
            {
                var dynamicAuthEntity = this.serviceMapper.ToIdentityProviderEntity(dynamicAuthModel);
                await uow.IdentityProvidersRepository.Add(dynamicAuthEntity);
            }
            catch (Exception e)
            {
                // Only the message survives; the original exception and its type are not kept.
                throw new DynamicAuthenticationCreationFailureException(e.Message);
            }

            // Commit runs outside the try, so a commit failure surfaces as its own exception
            // rather than as a creation failure.
            await uow.Commit();

            // GetByScheme opens a separate unit of work, so it reads the row only after the commit
            // above.
            var storedDynamicAuth = await this.GetByScheme(dynamicAuthModel.Scheme);
            if (storedDynamicAuth == null)
                throw new DynamicAuthenticationNotFoundException("Cannot find the Dynamic Authentication after storing it");

            return storedDynamicAuth;
        }

        public async Task<DynamicAuthenticationModel> Update(DynamicAuthenticationModel dynamicAuthModel)
        {
            if (dynamicAuthModel == null) throw new ArgumentNullException(nameof(dynamicAuthModel));
            if (string.IsNullOrWhiteSpace(dynamicAuthModel.Scheme)) throw new ArgumentException("Scheme is null or white space");

            using var uow = unitOfWorkFactory.Create();

            try
            {
                var idPModel = await uow.IdentityProvidersRepository.GetByScheme(dynamicAuthModel.Scheme);
                // This is thrown inside the try, so an unknown scheme reaches callers as
                // DynamicAuthenticationUpdateFailureException carrying this message.
                if (idPModel == null) throw new DynamicAuthenticationNotFoundException("Not found Dynamic Authentication with Scheme: " + dynamicAuthModel.Scheme);

                // Map to entity with existing IdP to preserve existing data
                var dynamicAuthEntity = this.serviceMapper.ToIdentityProviderEntity(dynamicAuthModel, idPModel);
                await uow.IdentityProvidersRepository.Update(dynamicAuthEntity);
            }
            catch (Exception e)
            {
                throw new DynamicAuthenticationUpdateFailureException(e.Message);
            }

            await uow.Commit();

            var storedDynamicAuth = await this.GetByScheme(dynamicAuthModel.Scheme);
            if (storedDynamicAuth == null)
                throw new DynamicAuthenticationNotFoundException("Cannot find the Dynamic Authentication after storing it");

            return storedDynamicAuth;
        }

        public async Task Delete(string scheme)
        {
            // Only null is rejected here; empty or blank schemes go on to the repository.
            if (scheme == null) throw new ArgumentNullException(nameof(scheme));

            using var uow = unitOfWorkFactory.Create();

            try
            {
                await uow.IdentityProvidersRepository.Delete(scheme);
            }
            catch (Exception e)
            {
                throw new DynamicAuthenticationDeleteFailureException(e.Message);
            }

            await uow.Commit();
        }

        /// <summary>
        /// This store reports itself valid unconditionally, with no checks.
        /// </summary>
        public Task<bool> IsValid()
        {
            return Task.FromResult(true);
        }
    }
}
