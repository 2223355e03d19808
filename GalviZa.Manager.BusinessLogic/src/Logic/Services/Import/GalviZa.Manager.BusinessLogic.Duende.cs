/*
 * Imports an exported configuration in one pass: clients with their SAML service providers or
 * WS-Federation relying parties, identity resources, protected resources with their scopes, and
 * claim types. `BatchCreate` drives the work. Every step except claim types writes through one
 * transactional unit of work, which is committed once after the scopes. Claim types are written
 * afterwards through a separate claim type store. Each step also appends before/after entries to a
 * shared `ImportAuditReport`, recording whether each item was created or updated.
 */
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Logic.Services.Saml;
using GalviZa.Manager.BusinessLogic.Mappers;
using Microsoft.AspNetCore.Identity;
using Cydetra.CustomIdentity.Interfaces;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Mappers;
using Cydetra.WsFederation.EntityFramework.Entities;
using Cydetra.WsFederation.EntityFramework.Mappers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;



#nullable disable
namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

/// <summary>
/// Turns an `ImportExportModel` into stored entities and reports every change it makes in an
/// `ImportAuditReport`.
/// </summary>
public class ImportBatchCreator : IImportBatchCreator
{
  /// <summary>
  /// Creates the unit of work that `BatchCreate` passes to every import step except claim types.
  /// </summary>
  private readonly IImportTransactionUnitOfWorkFactory factory;
  /// <summary>
  /// Built once in the constructor from the store factory and kept for the life of this instance;
  /// claim types are read and written only through it, never through the unit of work.
  /// </summary>
  private readonly ISSOClaimTypeStore claimTypeStore;
  private readonly IImportClientMapper mapper;
  private readonly ILookupNormalizer normalizer;

  public ImportBatchCreator(
    IImportTransactionUnitOfWorkFactory factory,
    IImportClientMapper mapper,
    ILookupNormalizer normalizer,
    ISSOStoreFactory storeFactory)
  {
    // `storeFactory` is checked but not kept, since the constructor only needs it to build the
    // claim type store.
    ArgumentNullException.ThrowIfNull((object) storeFactory, nameof (storeFactory));
    this.factory = factory ?? throw new ArgumentNullException(nameof (factory));
    this.mapper = mapper ?? throw new ArgumentNullException(nameof (mapper));
    this.normalizer = normalizer ?? throw new ArgumentNullException(nameof (normalizer));
    this.claimTypeStore = storeFactory.CreateClaimTypeStore();
  }

  public async Task<ImportAuditReport> BatchCreate(
    ImportExportModel import,
    ServiceImportConfiguration serviceImportConfiguration)
  {
    if (import == null)
      throw new ArgumentNullException(nameof (import));
    // Every repository call in the client, identity resource, protected resource and scope steps
    // shares this unit of work, so they are committed together.
    using (IImportTransactionUnitOfWork uow = this.factory.Create())
    {
      ImportAuditReport auditReport = new ImportAuditReport();
      foreach (ImportExportClient client in import.Clients)
      {
        ImportExportClient importClient = client;
        // `FirstOrDefault` returns null when no configuration has a matching `ResourceId`;
        // `ImportClient` reads the configuration only through `?.`, so a missing entry means
        // default behaviour.
        ServiceResourceConfiguration clientConfiguration = serviceImportConfiguration.Clients.FirstOrDefault<ServiceResourceConfiguration>((Func<ServiceResourceConfiguration, bool>) (client => client.ResourceId == importClient.ClientId));
        await this.ImportClient(uow, importClient, clientConfiguration, auditReport);
      }
      foreach (ImportExportIdentityResource identityResource in import.IdentityResources)
        await this.ImportIdentityResource(uow, identityResource, auditReport);
      foreach (ImportExportProtectedResource resource in import.ProtectedResources)
      {
        ImportExportProtectedResource importProtectedResource = resource;
        // Protected resources are matched by `Name` against `ResourceId`, where clients are
        // matched by `ClientId`.
        ServiceResourceConfiguration protectedResource = serviceImportConfiguration.ProtectedResources.FirstOrDefault<ServiceResourceConfiguration>((Func<ServiceResourceConfiguration, bool>) (pr => pr.ResourceId == importProtectedResource.Name));
        await this.ImportProtectedResource(uow, importProtectedResource, protectedResource, auditReport);
      }
      // Scopes run after all protected resources, and `Commit` runs only after that, so a throw in
      // any earlier step leaves everything uncommitted.
      await this.ImportScopes(uow, import.ProtectedResources);
      uow.Commit();
      // Claim types run after `Commit` and are not part of the unit of work.
      await this.ImportClaimType(import.ClaimTypes, auditReport);
      return auditReport;
    }
  }

  /// <summary>
  /// Replaces stored scopes with the imported ones, collected across all protected resources and
  /// de-duplicated by exact name.
  /// </summary>
  private async Task ImportScopes(
    IImportTransactionUnitOfWork uow,
    List<ImportExportProtectedResource> importProtectedResources)
  {
    List<string> mappedDomainScopes = new List<string>();
    foreach (ImportExportScope scope in importProtectedResources.SelectMany<ImportExportProtectedResource, ImportExportScope>((Func<ImportExportProtectedResource, IEnumerable<ImportExportScope>>) (ipr => ipr.Scopes)))
    {
      // Only the first occurrence of a name is written. For example, if resource A has scopes read
      // and write and resource B has read, then read is taken from A and B's copy is skipped.
      if (!mappedDomainScopes.Any<string>((Func<string, bool>) (s => s == scope.Name)))
      {
        Scope existingScope = await uow.ApiResourceRepository.GetByScopeName(scope.Name);
        // An existing scope with the same name is deleted and re-added rather than updated.
        if (existingScope != null)
          await uow.ApiResourceRepository.DeleteScope(existingScope.Name);
        mappedDomainScopes.Add(scope.Name);
        Scope newScope = this.mapper.MapExportApiScope(scope);
        await uow.ApiResourceRepository.AddScope(newScope);
      }
    }
  }

  /// <summary>
  /// Writes one client and rebuilds its SAML or WS-Federation extension, then records the old and
  /// new state in the audit report.
  /// </summary>
  private async Task ImportClient(
    IImportTransactionUnitOfWork uow,
    ImportExportClient importClient,
    ServiceResourceConfiguration importClientConfiguration,
    ImportAuditReport auditReport)
  {
    if (uow == null)
      throw new ArgumentNullException(nameof (uow));
    if (importClient == null)
      throw new ArgumentNullException(nameof (importClient));
    ImportAction clientImportAction = ImportAction.Create;
    Entities.Client client = this.mapper.MapExportClient(importClient, this.normalizer);
    Entities.Client foundClient = await uow.ClientRepository.GetByClientId(importClient.ClientId);
    // The existing client is updated in place only when it exists and the configuration asks to
    // keep its secrets. In every other case any existing client is deleted and the mapped one is
    // added, and the action stays Create even though a client was replaced.
    if (foundClient != null && importClientConfiguration?.UseExistingSecrets == true)
    {
      clientImportAction = ImportAction.Update;
      ImportBatchCreator.CloneClientSecrets(client, foundClient);
      await uow.ClientRepository.Update(client);
    }
    else
    {
      if (foundClient != null)
        await uow.ClientRepository.Delete(foundClient.ClientId);
      // Configured plain-text secrets replace the mapped secrets only when at least one is given;
      // otherwise the secrets from the mapper are kept.
      if (importClientConfiguration?.Secrets != null && importClientConfiguration.Secrets.Any<PlainTextSecret>())
        client.ClientSecrets = importClientConfiguration.Secrets.Select<PlainTextSecret, Entities.Services.Secret>((Func<PlainTextSecret, Entities.Services.Secret>) (secret => secret.ToImportServiceSecret())).ToList<Entities.Services.Secret>();
      await uow.ClientRepository.Add(client);
    }
    // Both the certificates and the provider are captured before deletion, so they can be reused
    // below and shown as the old state in the audit.
    ServiceProvider foundServiceProvider = await uow.ServiceProviderRepository.GetByClientId(importClient.ClientId);
    List<SigningCertificate> signingCertificate = (List<SigningCertificate>) null;
    byte[] unknownEncryptionCertificate = (byte[]) null;
    if (foundServiceProvider != null)
    {
      unknownEncryptionCertificate = foundServiceProvider.EncryptionCertificate;
      signingCertificate = foundServiceProvider.SigningCertificates;
      await uow.ServiceProviderRepository.Delete(foundServiceProvider);
    }
    // Any existing relying party is deleted whatever the new client type is, so a client that
    // changes protocol loses its old extension.
    RelyingParty foundRelyingParty = await uow.RelyingPartyRepository.GetByClientId(importClient.ClientId);
    if (foundRelyingParty != null)
      await uow.RelyingPartyRepository.Delete(foundRelyingParty);
    ClientWithExtensions importClientWithExtensions = new ClientWithExtensions()
    {
      Client = client
    };
    // Client types other than SAML and WS-Federation add no extension, and the audit entry then
    // carries only the client.
    switch (importClient.ClientType)
    {
      case GenericClientType.Saml:
        ServiceProvider serviceProvider = mapper.MapExportServiceProvider(importClient).ToEntity();
        // Reuse needs both the flag and an existing provider. The encryption certificate is copied
        // as is, even when it was null, and the signing certificates are rebuilt for the new
        // provider.
        if (importClientConfiguration?.UseExistingCertificates == true && foundServiceProvider != null)
        {
          serviceProvider.EncryptionCertificate = unknownEncryptionCertificate;
          serviceProvider.SigningCertificates = this.CloneSigningCertificates(signingCertificate, serviceProvider);
        }
        else if (importClientConfiguration?.Certificates != null)
        {
          if (importClientConfiguration.Certificates.EncryptionCertificate != null)
            serviceProvider.EncryptionCertificate = importClientConfiguration.Certificates.EncryptionCertificate;
          // Configured signing certificates replace the mapped ones only when the list is
          // non-empty. The encryption certificate above is applied separately whenever it is
          // non-null.
          if (importClientConfiguration.Certificates.SigningCertificates.Any<byte[]>())
            serviceProvider.SigningCertificates = importClientConfiguration.Certificates.SigningCertificates.Select<byte[], SigningCertificate>((Func<byte[], SigningCertificate>) (x => new SigningCertificate()
            {
              Certificate = x,
              ServiceProvider = serviceProvider
            })).ToList<SigningCertificate>();
        }
        await uow.ServiceProviderRepository.Add(serviceProvider);
        importClientWithExtensions.ServiceProvider = new SamlServiceProvider(new ServiceProviderWithName(serviceProvider, client.ClientName, client.Id));
        break;
      case GenericClientType.WsFederation:
        RelyingParty relyingParty = mapper.MapExportRelyingParty(importClient).ToEntity();
        await uow.RelyingPartyRepository.Add(relyingParty);
        importClientWithExtensions.RelyingParty = relyingParty;
        break;
    }
    // The old state is built from entities loaded before the deletions; `foundClient`,
    // `foundServiceProvider` and `foundRelyingParty` may each be null when nothing existed.
    ClientWithExtensions clientWithExtendedData = new ClientWithExtensions()
    {
      Client = foundClient,
      ServiceProvider = new SamlServiceProvider(new ServiceProviderWithName(foundServiceProvider, client.ClientName, client.Id)),
      RelyingParty = foundRelyingParty
    };
    ImportResourceReport<ClientWithExtensions> auditClient = new ImportResourceReport<ClientWithExtensions>(client.Id, importClientWithExtensions, clientWithExtendedData, clientImportAction);
    auditReport.Clients.Add(auditClient);
  }

  /// <summary>
  /// Creates new signing certificate entities linked to `newServiceProvider` instead of reusing
  /// those of the deleted provider. Only the certificate bytes are copied.
  /// </summary>
  private List<SigningCertificate> CloneSigningCertificates(
    List<SigningCertificate> existingSigningCertificates,
    ServiceProvider newServiceProvider)
  {
    return existingSigningCertificates.Select<SigningCertificate, SigningCertificate>((Func<SigningCertificate, SigningCertificate>) (x => new SigningCertificate()
    {
      Certificate = x.Certificate,
      ServiceProvider = newServiceProvider
    })).ToList<SigningCertificate>();
  }

  /// <summary>
  /// Replaces the client's mapped secrets with copies of the stored ones. Description, Expiration,
  /// Type and Value are copied; `Created` is not, unlike in `CloneApiResourceSecrets`.
  /// </summary>
  private static void CloneClientSecrets(Entities.Client client, Entities.Client existingClient)
  {
    client.ClientSecrets = new List<Entities.Services.Secret>();
    foreach (Entities.Services.Secret clientSecret in existingClient.ClientSecrets)
      client.ClientSecrets.Add(new Entities.Services.Secret()
      {
        Description = clientSecret.Description,
        Expiration = clientSecret.Expiration,
        Type = clientSecret.Type,
        Value = clientSecret.Value
      });
  }

  /// <summary>
  /// Identity resources are matched by name and always delete-then-add. The action is Update when
  /// one existed and Create otherwise.
  /// </summary>
  private async Task ImportIdentityResource(
    IImportTransactionUnitOfWork uow,
    ImportExportIdentityResource importIdentityResource,
    ImportAuditReport auditReport)
  {
    if (uow == null)
      throw new ArgumentNullException(nameof (uow));
    if (importIdentityResource == null)
      throw new ArgumentNullException(nameof (importIdentityResource));
    ImportAction identityResourceImportAction = ImportAction.Create;
    Entities.Services.IdentityResource identityResource = this.mapper.MapExportIdentityResource(importIdentityResource, this.normalizer);
    Entities.Services.IdentityResource foundIdentityResource = await uow.IdentityResourceRepository.GetByName(importIdentityResource.Name);
    if (foundIdentityResource != null)
    {
      await uow.IdentityResourceRepository.Delete(foundIdentityResource.Id);
      identityResourceImportAction = ImportAction.Update;
    }
    Entities.Services.IdentityResource entity = identityResource;
    await uow.IdentityResourceRepository.Add(entity);
    // `identityResource` and `entity` are the same object, so the reported id is whatever it holds
    // after `Add`.
    auditReport.IdentityResources.Add(new ImportResourceReport<Entities.Services.IdentityResource>(identityResource.Id, entity, foundIdentityResource, identityResourceImportAction));
  }

  /// <summary>
  /// Unlike clients, an existing protected resource keeps its id and is updated in place rather
  /// than deleted.
  /// </summary>
  private async Task ImportProtectedResource(
    IImportTransactionUnitOfWork uow,
    ImportExportProtectedResource importProtectedResource,
    ServiceResourceConfiguration protectedResourceConfiguration,
    ImportAuditReport auditReport)
  {
    if (uow == null)
      throw new ArgumentNullException(nameof (uow));
    if (importProtectedResource == null)
      throw new ArgumentNullException(nameof (importProtectedResource));
    ImportAction protectedResourceImportAction = ImportAction.Create;
    Entities.Services.ApiResource protectedResource = this.mapper.MapExportProtectedResource(importProtectedResource);
    // Configured secrets are applied before the lookup, so they stay in effect on update unless
    // the stored secrets are cloned over them below.
    if (protectedResourceConfiguration?.Secrets != null && protectedResourceConfiguration.Secrets.Any<PlainTextSecret>())
      protectedResource.ApiSecrets = (ICollection<Entities.Services.Secret>) protectedResourceConfiguration.Secrets.Select<PlainTextSecret, Entities.Services.Secret>((Func<PlainTextSecret, Entities.Services.Secret>) (secret => secret.ToClientServiceSecret())).ToList<Entities.Services.Secret>();
    IEnumerable<Entities.Services.ApiResourceScope> source = this.mapper.MapExportProtectedResourceScopes(importProtectedResource);
    // `Scopes` holds only scope names taken from the mapped scope entities; the scope rows
    // themselves are written later by `ImportScopes`.
    protectedResource.Scopes = (ICollection<string>) source.Select<Entities.Services.ApiResourceScope, string>((Func<Entities.Services.ApiResourceScope, string>) (x => x.Scope)).ToList<string>();
    // The extended form is built before the id is known, so its `Id` is patched below when a
    // stored resource exists.
    ExtendedApiResource extendedApiResource = protectedResource.ToExtendedApiResource(this.normalizer);
    Entities.Services.ApiResource foundProtectedResource = await uow.ApiResourceRepository.GetByApiResourceName(importProtectedResource.Name);
    if (foundProtectedResource != null)
    {
      extendedApiResource.Id = foundProtectedResource.Id;
      protectedResource.Id = foundProtectedResource.Id;
      protectedResourceImportAction = ImportAction.Update;
      // Stored secrets are copied only when the flag is set and the stored resource has at least
      // one secret. Otherwise the configured or mapped secrets are kept even with the flag set.
      if (protectedResourceConfiguration?.UseExistingSecrets == true && foundProtectedResource.ApiSecrets.Any<Entities.Services.Secret>())
        ImportBatchCreator.CloneApiResourceSecrets(protectedResource, foundProtectedResource);
      await uow.ApiResourceRepository.Update(protectedResource);
    }
    else
      await uow.ApiResourceRepository.Add(protectedResource);
    // The reported id is the stored resource's id on update, or the value produced by
    // `ToExtendedApiResource` on create.
    auditReport.ProtectedResources.Add(new ImportResourceReport<Entities.Services.ApiResource>(extendedApiResource.Id, protectedResource, foundProtectedResource, protectedResourceImportAction));
  }

  /// <summary>
  /// Replaces the resource's secrets with copies of the stored ones, including `Created`.
  /// </summary>
  private static void CloneApiResourceSecrets(
    Entities.Services.ApiResource apiResource,
    Entities.Services.ApiResource existingApiResource)
  {
    apiResource.ApiSecrets = (ICollection<Entities.Services.Secret>) new List<Entities.Services.Secret>();
    foreach (Entities.Services.Secret apiSecret in (IEnumerable<Entities.Services.Secret>) existingApiResource.ApiSecrets)
      apiResource.ApiSecrets.Add(new Entities.Services.Secret()
      {
        Description = apiSecret.Description,
        Expiration = apiSecret.Expiration,
        Type = apiSecret.Type,
        Value = apiSecret.Value,
        Created = apiSecret.Created
      });
  }

  /// <summary>
  /// Splits the imported claim types into updates and creates by comparing names after
  /// `normalizer.NormalizeName`, then writes each group with one bulk call.
  /// </summary>
  private async Task ImportClaimType(
    IList<ImportExportClaimType> importClaimTypes,
    ImportAuditReport auditReport)
  {
    if (importClaimTypes == null)
      throw new ArgumentNullException(nameof (importClaimTypes));
    if (auditReport == null)
      throw new ArgumentNullException(nameof (auditReport));
    List<ISSOClaimType> importClaimTypesMapped = importClaimTypes.Select<ImportExportClaimType, ISSOClaimType>((Func<ImportExportClaimType, ISSOClaimType>) (importClaimType => this.mapper.MapExportClaimType(importClaimType).ToSSOClaimType(this.normalizer))).ToList<ISSOClaimType>();
    // With a normalizer that upper-cases, an imported `Email` and a stored `email` both become
    // `EMAIL` and count as the same claim type.
    List<string> importClaimTypeNames = importClaimTypes.Select<ImportExportClaimType, string>((Func<ImportExportClaimType, string>) (claimType => this.normalizer.NormalizeName(claimType.Name))).ToList<string>();
    // The store's full list is loaded and filtered in memory. Only stored claim types with an
    // imported counterpart are updated; others are left untouched.
    List<ISSOClaimType> claimTypesToUpdate = (await this.claimTypeStore.GetAllClaimTypes()).Where<ISSOClaimType>((Func<ISSOClaimType, bool>) (claimType => importClaimTypeNames.Contains(this.normalizer.NormalizeName(claimType.Name)))).ToList<ISSOClaimType>();
    foreach (ISSOClaimType auditClaimType in claimTypesToUpdate)
    {
      // The imported counterpart is looked up by normalized name.
      ISSOClaimType importUpdatedClaimType = importClaimTypesMapped.FirstOrDefault<ISSOClaimType>((Func<ISSOClaimType, bool>) (importCt => this.normalizer.NormalizeName(importCt.Name) == this.normalizer.NormalizeName(auditClaimType.Name)));
      // The before snapshot is taken before the fields below are overwritten. The stored `Name` is
      // not overwritten, so a stored name keeps its own casing.
      Entities.Services.ClaimType before = auditClaimType.ToService();
      auditClaimType.Description = importUpdatedClaimType.Description;
      auditClaimType.RegularExpressionValidationRule = importUpdatedClaimType.RegularExpressionValidationRule;
      auditClaimType.RegularExpressionValidationFailureDescription = importUpdatedClaimType.RegularExpressionValidationFailureDescription;
      auditClaimType.IsRequired = importUpdatedClaimType.IsRequired;
      auditClaimType.ValueType = importUpdatedClaimType.ValueType;
      auditClaimType.IsUserEditable = importUpdatedClaimType.IsUserEditable;
      // The audit's new state is the imported object, while the id is the stored one.
      auditReport.ClaimTypes.Add(new ImportResourceReport<Entities.Services.ClaimType>(auditClaimType.Id, importUpdatedClaimType.ToService(), before, ImportAction.Update));
    }
    await this.claimTypeStore.BulkUpdateClaimTypes((IEnumerable<ISSOClaimType>) claimTypesToUpdate);
    // Every imported claim type whose normalized name matched nothing stored is created. If two
    // imported entries normalize to the same new name, both land here.
    List<ISSOClaimType> claimTypesToCreate = importClaimTypesMapped.Where<ISSOClaimType>((Func<ISSOClaimType, bool>) (claimType => claimTypesToUpdate.All<ISSOClaimType>((Func<ISSOClaimType, bool>) (ctToUpdate => this.normalizer.NormalizeName(ctToUpdate.Name) != this.normalizer.NormalizeName(claimType.Name))))).ToList<ISSOClaimType>();
    // Created entries are reported with no before state and with the id the mapping assigned,
    // since they are added to the report before `BulkCreateClaimTypes` runs.
    foreach (ISSOClaimType ssoClaimType in claimTypesToCreate)
      auditReport.ClaimTypes.Add(new ImportResourceReport<Entities.Services.ClaimType>(ssoClaimType.Id, ssoClaimType.ToService(), (Entities.Services.ClaimType) null, ImportAction.Create));
    await this.claimTypeStore.BulkCreateClaimTypes((IEnumerable<ISSOClaimType>) claimTypesToCreate);
  }
}
