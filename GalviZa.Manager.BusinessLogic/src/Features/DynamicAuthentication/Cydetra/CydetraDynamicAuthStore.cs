/*
 * Stores dynamic authentication providers by turning AdminUI models into repository entities and
 * back through the injected service mapper. Each write (add, update, delete) stages its change in
 * the repository, wraps any staging error in a feature-specific exception, and then calls Commit.
 * Add and Update then read the record back by scheme, so the caller receives the model as stored.
 * The scheme is the lookup key throughout.
 */
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using AdminUI.Features.DynamicAuthentication;
using Pagination = GalviZa.Manager.BusinessLogic.Shared.Models.Pagination;

namespace GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra
{
	public class CydetraDynamicAuthStore : AdminUI.Features.DynamicAuthentication.IDynamicAuthStore
	{
		private readonly ICydetraIdentityProvidersRepository repo;
		private readonly AdminUI.Features.DynamicAuthentication.IDynamicAuthServiceMapper<CydetraIdentityProviderEntity> serviceMapper;

		public CydetraDynamicAuthStore(ICydetraIdentityProvidersRepository repo, AdminUI.Features.DynamicAuthentication.IDynamicAuthServiceMapper<CydetraIdentityProviderEntity> serviceMapper)
		{
			this.repo = repo ?? throw new ArgumentNullException(nameof(repo));
			this.serviceMapper = serviceMapper ?? throw new ArgumentNullException(nameof(serviceMapper));
		}

		/// <summary>
		/// Total comes from the repository. The Select is lazy, so the mapper runs only when the
		/// caller enumerates Results.
		/// </summary>
		public async Task<(int TotalCount, IEnumerable<AdminUI.Features.DynamicAuthentication.DynamicAuthenticationModel> Results)> Get(Pagination pagination, 
			string scheme, string filters = null)
		{
			var idProviders = await repo.Get(pagination, scheme, filters);

			var authenticationModels = idProviders.IdentityProviders
				.Select(idp => serviceMapper.ToDynamicAuthModel(idp));
				
			return (idProviders.Total, authenticationModels);
		}

		/// <summary>
		/// Throws on a null scheme. Returns null when no provider has that scheme.
		/// </summary>
		public async Task<AdminUI.Features.DynamicAuthentication.DynamicAuthenticationModel> GetByScheme(string scheme)
		{
			if (scheme == null) throw new ArgumentNullException(nameof(scheme));

			var idProvider = await repo.GetByScheme(scheme);

			return idProvider == null ? null : serviceMapper.ToDynamicAuthModel(idProvider);
		}

		public async Task<AdminUI.Features.DynamicAuthentication.DynamicAuthenticationModel> Add(AdminUI.Features.DynamicAuthentication.DynamicAuthenticationModel dynamicAuthModel)
		{
			if (dynamicAuthModel == null) throw new ArgumentNullException(nameof(dynamicAuthModel));
			
			if(string.IsNullOrWhiteSpace(dynamicAuthModel.Scheme)) throw new ArgumentNullException(nameof(dynamicAuthModel), "Scheme cannot be null or whitespace.");

			// For OIDC providers, fills in sign-out paths the caller left blank. For scheme "corp"
			// these become "/signout-callback-corp" and "/signout-corp". If OidcOptions is null or
			// not an OidcOptions, fresh options replace it.
			if (dynamicAuthModel.Type == DynamicAuthenticationType.OIDC)
			{
				if (dynamicAuthModel.OidcOptions is not OidcOptions options)
					options = new AdminUI.Features.DynamicAuthentication.OidcOptions();

				if(string.IsNullOrWhiteSpace(options.SignedOutCallbackPath))
					options.SignedOutCallbackPath = $"/signout-callback-{dynamicAuthModel.Scheme}";

				if(string.IsNullOrWhiteSpace(options.RemoteSignOutPath))
					options.RemoteSignOutPath = $"/signout-{dynamicAuthModel.Scheme}";
				
				dynamicAuthModel.OidcOptions = options;
			}

			// Mapping or staging errors are rethrown with only their message. The original
			// exception is not attached as the inner exception.
			try
			{
				var idprov = serviceMapper.ToIdentityProviderEntity(dynamicAuthModel);
			
				await repo.Add(idprov);
			}
			catch (Exception ex)
			{
				throw new AdminUI.Features.DynamicAuthentication.DynamicAuthenticationCreationFailureException(ex.Message);
			}

			// Commit sits outside the try, so exceptions from Commit propagate as they are rather
			// than as creation failures.
			await repo.Commit();

			// Reloads by scheme so the returned model reflects what was committed. A missing
			// record here becomes a not-found error.
			var dynamicAuthenticationModel = await GetByScheme(dynamicAuthModel.Scheme);

			if(dynamicAuthenticationModel == null)
				throw new AdminUI.Features.DynamicAuthentication.DynamicAuthenticationNotFoundException("Cannot find the Dynamic Authentication after storing it");
			
			return dynamicAuthenticationModel;
		}

		public async Task<AdminUI.Features.DynamicAuthentication.DynamicAuthenticationModel> Update(AdminUI.Features.DynamicAuthentication.DynamicAuthenticationModel dynamicAuthModel)
		{
			if (dynamicAuthModel == null) throw new ArgumentNullException(nameof(dynamicAuthModel));
			if (string.IsNullOrWhiteSpace(dynamicAuthModel.Scheme)) throw new ArgumentException("Scheme is null or white space");

			// The not-found exception thrown inside this try is itself caught and rethrown as an
			// update failure.
			try
			{
				var idProvider = await repo.GetByScheme(dynamicAuthModel.Scheme);

				if (idProvider == null)
					throw new AdminUI.Features.DynamicAuthentication.DynamicAuthenticationNotFoundException($"Not found Dynamic Authentication with Scheme: {dynamicAuthModel.Scheme}");

				// The mapper receives the existing entity, so the new entity is built from both
				// the model and the stored record.
				var newIdProvider = serviceMapper.ToIdentityProviderEntity(dynamicAuthModel, idProvider);
			
				await repo.Update(newIdProvider);
			}
			catch (Exception ex)
			{
				throw new AdminUI.Features.DynamicAuthentication.DynamicAuthenticationUpdateFailureException(ex.Message);
			}

			await repo.Commit();

			var dynamicAuthenticationModel = await GetByScheme(dynamicAuthModel.Scheme);

			if (dynamicAuthenticationModel == null)
				throw new AdminUI.Features.DynamicAuthentication.DynamicAuthenticationNotFoundException("Cannot find the Dynamic Authentication after storing it");
			
			return dynamicAuthenticationModel;
		}

		public async Task Delete(string scheme)
		{
			// Only null is rejected. An empty or whitespace scheme is passed on to the repository.
			if (scheme == null) throw new ArgumentNullException(nameof(scheme));
			
			try
			{
				await repo.Delete(scheme);
			}
			catch (Exception ex)
			{
				throw new AdminUI.Features.DynamicAuthentication.DynamicAuthenticationDeleteFailureException(ex.Message);
			}

			await repo.Commit();
		}

		public async Task<bool> IsValid()
		{
			return await repo.IsValid();
		}
	}
}
