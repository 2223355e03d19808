/*
 * Writes an exported set of clients, identity resources, protected resources, scopes and claim
 * types into the store and returns an audit report with the new and previous state of each item.
 * BatchCreate drives the import: it runs every resource kind through one unit of work, calls
 * Commit, and only then writes claim types through a separate claim type store. Each item is
 * matched to what is already stored by client id or name, and a per-resource configuration entry
 * decides whether existing secrets and SAML certificates are kept or replaced by configured ones.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Logic.Services.Saml;
using GalviZa.Manager.BusinessLogic.Mappers;
using Microsoft.AspNetCore.Identity;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Mappers;
using Cydetra.WsFederation.EntityFramework.Mappers;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import
{
	public class ImportBatchCreator : IImportBatchCreator
	{
		/// <summary>
		/// Creates the unit of work that BatchCreate shares across every client, identity resource,
		/// protected resource and scope write.
		/// </summary>
		private readonly IImportTransactionUnitOfWorkFactory factory;
		private readonly Cydetra.CustomIdentity.Interfaces.ISSOClaimTypeStore claimTypeStore;
		private readonly IImportClientMapper mapper;
		private readonly ILookupNormalizer normalizer;

		/// <summary>
		/// The claim type store is built once here from storeFactory, which is null-checked first
		/// because it is used at once rather than stored.
		/// </summary>
		public ImportBatchCreator(IImportTransactionUnitOfWorkFactory factory, IImportClientMapper mapper, ILookupNormalizer normalizer, Cydetra.CustomIdentity.Interfaces.ISSOStoreFactory storeFactory)
		{
			ArgumentNullException.ThrowIfNull(storeFactory, nameof(storeFactory));

			this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
			this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
			this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
			this.claimTypeStore = storeFactory.CreateClaimTypeStore();
		}

		/// <summary>
		/// Steps run in a fixed order: clients, identity resources, protected resources, shared
		/// scopes, Commit, then claim types; each helper adds its entries to the same auditReport.
		/// </summary>
		public async Task<ImportAuditReport> BatchCreate(ImportExportModel import, ServiceImportConfiguration serviceImportConfiguration)
		{
			if (import == null)
			{
				throw new ArgumentNullException(nameof(import));
			}

			using (var uow = factory.Create())
			{
				var auditReport = new ImportAuditReport();

				foreach (var importClient in import.Clients)
				{
					// If no configuration entry matches the client id, null is passed on and
					// ImportClient keeps the imported secrets and certificates.
					ServiceResourceConfiguration? importClientConfiguration = serviceImportConfiguration.Clients.FirstOrDefault(client => client.ResourceId == importClient.ClientId);
					await this.ImportClient(uow, importClient, importClientConfiguration!, auditReport);
				}

				foreach (var importIdentityResource in import.IdentityResources)
				{
					await this.ImportIdentityResource(uow, importIdentityResource, auditReport);
				}

				foreach (var importProtectedResource in import.ProtectedResources)
				{
					// Protected resources are matched to configuration by Name, while clients are
					// matched by ClientId; a missing entry again passes null on.
					ServiceResourceConfiguration? importProtectedResourceConfiguration = serviceImportConfiguration.ProtectedResources.FirstOrDefault(pr => pr.ResourceId == importProtectedResource.Name);
					await this.ImportProtectedResource(uow, importProtectedResource, importProtectedResourceConfiguration!, auditReport);
				}

				// Scopes are written after all protected resources, from the scopes of every
				// imported protected resource at once.
				await this.ImportScopes(uow, import.ProtectedResources);

				uow.Commit();
				// Claim types are written through claimTypeStore rather than the unit of work, and
				// this call runs only after Commit has already been called.
				await this.ImportClaimType(import.ClaimTypes, auditReport);

				return auditReport;
			}
		}

		/// <summary>
		/// Scope names are deduplicated across resources, so the first scope with a given name
		/// wins: if two resources both list "read", only the first one's definition is
		/// deleted-and-replaced and added once.
		/// </summary>
		private async Task ImportScopes(IImportTransactionUnitOfWork uow, List<ImportExportProtectedResource> importProtectedResources)
		{
			var mappedDomainScopes = new List<string>();

			foreach (var scope in importProtectedResources.SelectMany(ipr => ipr.Scopes))
			{
				if(!mappedDomainScopes.Any(s => s == scope.Name))
				{
					var foundScope = await uow.ApiResourceRepository.GetByScopeName(scope.Name);

					// A stored scope with the same name is deleted before the imported one is
					// added, so the imported definition replaces it.
					if (foundScope != null)
					{
						await uow.ApiResourceRepository.DeleteScope(foundScope.Name);
					}

					mappedDomainScopes.Add(scope.Name);
					var scopeEntity = mapper.MapExportApiScope(scope);
					await uow.ApiResourceRepository.AddScope(scopeEntity);
				}
			}
		}

		private async Task ImportClient(IImportTransactionUnitOfWork uow, ImportExportClient importClient, ServiceResourceConfiguration importClientConfiguration, ImportAuditReport auditReport)
		{
			if (uow == null)
			{
				throw new ArgumentNullException(nameof(uow));
			}

			if (importClient == null)
			{
				throw new ArgumentNullException(nameof(importClient));
			}

			// Stays Created unless the client exists and UseExistingSecrets is set; an existing
			// client without that flag is deleted and re-added, and is reported as Created.
			var clientImportAction = ImportAction.Created;
			var client = mapper.MapExportClient(importClient, normalizer);

			var foundClient = await uow.ClientRepository.GetByClientId(importClient.ClientId);
			// The "?. == true" form treats a null configuration as not asking to keep secrets.
			if (foundClient != null && importClientConfiguration?.UseExistingSecrets == true)
			{
				clientImportAction = ImportAction.Updated;
				// Replaces the secrets from the import with copies of the stored client's secrets
				// before updating.
				CloneClientSecrets(client, foundClient);

				await uow.ClientRepository.Update(client);
			}
			else
			{
				if (foundClient != null)
				{
					await uow.ClientRepository.Delete(foundClient.ClientId);
				}

				// Configured secrets replace the imported ones only when the list is non-empty;
				// otherwise the secrets produced by the mapper are kept.
				if (importClientConfiguration?.Secrets != null && importClientConfiguration.Secrets.Any())
				{
					client.ClientSecrets = importClientConfiguration.Secrets.Select(secret => Logic.Mappers.DomainMappers.ToImportServiceSecret(secret)).ToList();
				}

				await uow.ClientRepository.Add(client);
			}

			// The existing SAML certificates are captured before the service provider is deleted
			// so they can be reused below; the old provider and relying party are deleted whatever
			// the new client type is.
			var foundServiceProvider = await uow.ServiceProviderRepository.GetByClientId(importClient.ClientId);
			ExistingSamlCertificates? existingSamlCertificates = null;
			if (foundServiceProvider != null)
			{
				existingSamlCertificates = new ExistingSamlCertificates
				{
					ExistingEncryptionCertificate = foundServiceProvider.EncryptionCertificate,
					ExistingSigningCertificates = foundServiceProvider.SigningCertificates
				};

				await uow.ServiceProviderRepository.Delete(foundServiceProvider);
			}

			var foundRelyingParty = await uow.RelyingPartyRepository.GetByClientId(importClient.ClientId);

			if (foundRelyingParty != null)
			{
				await uow.RelyingPartyRepository.Delete(foundRelyingParty);
			}

			ClientWithExtensions importClientWithExtensions = new ClientWithExtensions { Client = client };

			// Client types other than Saml and WsFed get neither a service provider nor a relying
			// party.
			switch (importClient.ClientType)
			{
				case GenericClientType.Saml:
					var serviceProvider = mapper.MapExportServiceProvider(importClient).ToEntity();

					// Old certificates are reused only when the configuration asks for it and a
					// service provider existed before this import.
					if (importClientConfiguration?.UseExistingCertificates == true && existingSamlCertificates != null)
					{
						serviceProvider.EncryptionCertificate = existingSamlCertificates.ExistingEncryptionCertificate;

						// New certificate entities pointing at the new service provider are built
						// instead of reattaching the old ones, which belonged to the deleted
						// provider.
						serviceProvider.SigningCertificates = this.CloneSigningCertificates(existingSamlCertificates.ExistingSigningCertificates, serviceProvider);
					}
					else if (importClientConfiguration?.Certificates != null)
					{
						if (importClientConfiguration.Certificates.EncryptionCertificate != null)
						{
							serviceProvider.EncryptionCertificate = importClientConfiguration.Certificates.EncryptionCertificate;
						}

						// Configured signing certificates replace the mapped ones only when at
						// least one is given.
						if (importClientConfiguration.Certificates.SigningCertificates.Any())
						{
							serviceProvider.SigningCertificates = importClientConfiguration.Certificates.SigningCertificates.Select(x => new Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities.SigningCertificate {  Certificate = x, ServiceProvider = serviceProvider})
								.ToList();
						}
					}

					await uow.ServiceProviderRepository.Add(serviceProvider);
					importClientWithExtensions.ServiceProvider = new SamlServiceProvider(new ServiceProviderWithName(serviceProvider, client.ClientName, client.Id));
					break;
				case GenericClientType.WsFed:
					var relyingParty = mapper.MapExportRelyingParty(importClient).ToEntity();
					await uow.RelyingPartyRepository.Add(relyingParty);
					importClientWithExtensions.RelyingParty = relyingParty;

					break;
			}

			// The before-state for the audit entry is built even when nothing was found, using the
			// new client's name and Id for the wrapped service provider.
			ClientWithExtensions existingClientWithExtensions = new ClientWithExtensions { Client = foundClient, ServiceProvider = new SamlServiceProvider(new ServiceProviderWithName(foundServiceProvider, client.ClientName, client.Id)), RelyingParty = foundRelyingParty };
			ImportResourceReport<ClientWithExtensions> clientReport = new ImportResourceReport<ClientWithExtensions>(client.Id, importClientWithExtensions, existingClientWithExtensions, clientImportAction);

			auditReport.Clients.Add(clientReport);
		}

		/// <summary>
		/// Copies only each certificate value into a new entity whose ServiceProvider is
		/// newServiceProvider.
		/// </summary>
		private List<Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities.SigningCertificate> CloneSigningCertificates(List<Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities.SigningCertificate> existingSigningCertificates, Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities.ServiceProvider newServiceProvider)
		{
			return existingSigningCertificates
				.Select(x => new Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities.SigningCertificate { Certificate = x.Certificate, ServiceProvider = newServiceProvider})
				.ToList();
		}

		/// <summary>
		/// Copies Description, Expiration, Type and Value of each stored secret into new Secret
		/// objects; Created is not copied here.
		/// </summary>
		static void CloneClientSecrets(Client client, Client existingClient)
		{
			client.ClientSecrets = new List<Secret>();

			foreach (var secret in existingClient.ClientSecrets)
			{
				client.ClientSecrets.Add(new Secret() { Description = secret.Description, Expiration = secret.Expiration, Type = secret.Type, Value = secret.Value });
			}
		}

		private async Task ImportIdentityResource(IImportTransactionUnitOfWork uow, ImportExportIdentityResource importIdentityResource, ImportAuditReport auditReport)
		{
			if (uow == null)
			{
				throw new ArgumentNullException(nameof(uow));
			}

			if (importIdentityResource == null)
			{
				throw new ArgumentNullException(nameof(importIdentityResource));
			}

			// An identity resource found by name is always deleted and the mapped one added in its
			// place; the action is Updated only when one existed.
			var importAction = ImportAction.Created;
			var identityResource = mapper.MapExportIdentityResource(importIdentityResource, normalizer);

			var foundIdentityResource = await uow.IdentityResourceRepository.GetByName(importIdentityResource.Name);
			if (foundIdentityResource != null)
			{
				await uow.IdentityResourceRepository.Delete(foundIdentityResource.Id);
				importAction = ImportAction.Updated;
			}

			var identityResourceEntity = identityResource;
			await uow.IdentityResourceRepository.Add(identityResourceEntity);

			// The deleted resource is reported as the previous state, or null when none existed.
			auditReport.IdentityResources.Add(new ImportResourceReport<IdentityResource>(identityResource.Id, identityResourceEntity, foundIdentityResource, importAction));
		}

		private async Task ImportProtectedResource(IImportTransactionUnitOfWork uow, ImportExportProtectedResource importProtectedResource, ServiceResourceConfiguration protectedResourceConfiguration, ImportAuditReport auditReport)
		{
			if (uow == null)
			{
				throw new ArgumentNullException(nameof(uow));
			}

			if (importProtectedResource == null)
			{
				throw new ArgumentNullException(nameof(importProtectedResource));
			}

			var importAction = ImportAction.Created;
			var protectedResource = mapper.MapExportProtectedResource(importProtectedResource);

			// Configured secrets are applied before the existence check, so UseExistingSecrets can
			// still override them below.
			if (protectedResourceConfiguration?.Secrets != null && protectedResourceConfiguration.Secrets.Any())
			{
				protectedResource.ApiSecrets = protectedResourceConfiguration.Secrets.Select(secret => Logic.Mappers.DomainMappers.ToClientServiceSecret(secret)).ToList();
			}

			var protectedResourceScopes = mapper.MapExportProtectedResourceScopes(importProtectedResource);
			protectedResource.Scopes = protectedResourceScopes.Select(x => x.Scope).ToList();

			// Built before the Id is known, so the stored Id is copied onto both objects when a
			// match is found.
			var extendedProtectedResource = protectedResource.ToExtendedApiResource(this.normalizer);

			var foundProtectedResource = await uow.ApiResourceRepository.GetByApiResourceName(importProtectedResource.Name);
			if (foundProtectedResource != null)
			{
				extendedProtectedResource.Id = foundProtectedResource.Id;
				protectedResource.Id = foundProtectedResource.Id;
				importAction = ImportAction.Updated;

				// Stored secrets are cloned only when the configuration asks and the stored
				// resource has at least one; otherwise the configured or imported secrets are
				// kept.
				if (protectedResourceConfiguration?.UseExistingSecrets == true && foundProtectedResource.ApiSecrets.Any())
				{
					CloneApiResourceSecrets(protectedResource, foundProtectedResource);
				}

				// Unlike clients and identity resources, an existing protected resource is updated
				// in place under its stored Id rather than deleted and re-added.
				await uow.ApiResourceRepository.Update(protectedResource);
			}
			else
			{
				await uow.ApiResourceRepository.Add(protectedResource);
			}

			auditReport.ProtectedResources.Add(new ImportResourceReport<ApiResource>(extendedProtectedResource.Id, protectedResource, foundProtectedResource, importAction));
		}

		/// <summary>
		/// Copies Description, Expiration, Type, Value and Created of each stored secret into new
		/// Secret objects.
		/// </summary>
		private static void CloneApiResourceSecrets(ApiResource apiResource, ApiResource existingApiResource)
		{
			apiResource.ApiSecrets = new List<Secret>();

			foreach (var secret in existingApiResource.ApiSecrets)
			{
				apiResource.ApiSecrets.Add(new Secret() { Description = secret.Description, Expiration = secret.Expiration, Type = secret.Type, Value = secret.Value, Created = secret.Created });
			}
		}

		/// <summary>
		/// Imported claim types are matched to stored ones by normalized name: if the normalizer
		/// maps "Email" and "EMAIL" to the same value, a stored "EMAIL" is updated from an imported
		/// "Email", and imported names with no match are created.
		/// </summary>
		private async Task ImportClaimType(IList<ImportExportClaimType> importClaimTypes, ImportAuditReport auditReport)
		{
			if (importClaimTypes == null)
			{
				throw new ArgumentNullException(nameof(importClaimTypes));
			}

			if (auditReport == null)
			{
				throw new ArgumentNullException(nameof(auditReport));
			}

			var importClaimTypesMapped = importClaimTypes
				.Select(importClaimType => mapper.MapExportClaimType(importClaimType).ToSSOClaimType(this.normalizer))
				.ToList();

			var selectedNames = importClaimTypes
				.Select(claimType => normalizer.NormalizeName(claimType.Name))
				.ToList();

			// All stored claim types are loaded so matching can happen in memory with the same
			// normalizer.
			var currentClaimTypes = await claimTypeStore.GetAllClaimTypes();

			var claimTypesToUpdate = currentClaimTypes
				.Where(claimType => selectedNames.Contains(normalizer.NormalizeName(claimType.Name)))
				.ToList();

			foreach (var claimTypeToUpdate in claimTypesToUpdate)
			{
				// This lookup compares normalized names, the same way as the selection above.
				var claimTypeFromImport = importClaimTypesMapped.FirstOrDefault(importCt => normalizer.NormalizeName(importCt.Name) == normalizer.NormalizeName(claimTypeToUpdate.Name));

				//map original
				var oldClaimTypeMapped = claimTypeToUpdate.ToService();

				// Only these six fields are taken from the import; the stored Id and Name are
				// kept.
				claimTypeToUpdate.Description = claimTypeFromImport!.Description;
				claimTypeToUpdate.RegularExpressionValidationRule = claimTypeFromImport.RegularExpressionValidationRule;
				claimTypeToUpdate.RegularExpressionValidationFailureDescription = claimTypeFromImport.RegularExpressionValidationFailureDescription;
				claimTypeToUpdate.IsRequired = claimTypeFromImport.IsRequired;
				claimTypeToUpdate.ValueType = claimTypeFromImport.ValueType;
				claimTypeToUpdate.IsUserEditable = claimTypeFromImport.IsUserEditable;

				auditReport.ClaimTypes.Add(new ImportResourceReport<ClaimType>(claimTypeToUpdate.Id, claimTypeFromImport.ToService(), oldClaimTypeMapped, ImportAction.Updated));
			}

			// All matched claim types are saved in one bulk call, which is made even when the list
			// is empty.
			await claimTypeStore.BulkUpdateClaimTypes(claimTypesToUpdate);

			// An imported claim type is created only if no updated one shares its normalized name;
			// two imported entries with the same normalized name and no stored match are both
			// added.
			var claimTypesToAdd = importClaimTypesMapped
				.Where(claimType => claimTypesToUpdate.All(ctToUpdate => normalizer.NormalizeName(ctToUpdate.Name) != normalizer.NormalizeName(claimType.Name)))
				.ToList();

			foreach (var claimType in claimTypesToAdd)
			{
				// New claim types are reported as Created with no previous state.
				auditReport.ClaimTypes.Add(new ImportResourceReport<ClaimType>(claimType.Id, claimType.ToService(), null, ImportAction.Created));
			}

			await claimTypeStore.BulkCreateClaimTypes(claimTypesToAdd);
		}
	}
}
