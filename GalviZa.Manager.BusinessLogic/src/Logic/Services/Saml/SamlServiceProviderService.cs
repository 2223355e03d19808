/*
 * Reads and changes the SAML service-provider settings stored for a client, opening a new unit of
 * work in each call. Each write looks up the provider by its extended client database id through
 * GetServiceProvider, which throws NoSuchSamlServiceProviderException when there is none. It then
 * mutates the tracked entity, commits, and returns a result object built from the updated entity.
 * Certificates are stored as raw bytes and reloaded with X509CertificateLoader whenever they must
 * be compared or reported. The settings update first takes a detached copy of the entity, so its
 * result can hold both the old and the new state.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.Models.SAML;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;
using System.Security.Cryptography.X509Certificates;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Saml;

public class SamlServiceProviderService : IConfigureSamlServiceProvider
{
    private readonly IUnitOfWorkFactory uowFactory;
    /// <summary>
    /// Turns a loaded entity into the returned ISamlServiceProvider; the one-argument constructor
    /// supplies SamlServiceProvider, while the certificate methods use that constructor directly
    /// instead of this delegate.
    /// </summary>
    private readonly Func<ServiceProviderWithName, ISamlServiceProvider> mapEntity;

    public SamlServiceProviderService(IUnitOfWorkFactory uowFactory) : this(uowFactory, (e) => new SamlServiceProvider(e))
    {
    }

    public SamlServiceProviderService(IUnitOfWorkFactory uowFactory, Func<ServiceProviderWithName, ISamlServiceProvider> mapEntity)
    {
        this.uowFactory = uowFactory;
        this.mapEntity = mapEntity;
    }

    /// <summary>
    /// Unlike the write methods, this lookup returns null for a missing provider instead of
    /// throwing.
    /// </summary>
    public async Task<ISamlServiceProvider?> FindServiceProviderByClientDbId(string extendedClientDbId)
    {
        using var uow = uowFactory.Create();
        var serviceProviderEntity = await uow.ServiceProviderRepository.GetByClientIdWithName(extendedClientDbId);
        if (serviceProviderEntity == null)
        {
            return null;
        }
        var serviceProvider = mapEntity(serviceProviderEntity);
        return serviceProvider;
    }

    public async Task<SamlServiceProviderUpdateResult> UpdateServiceProviderForClient(ServiceProviderUpdateRequest samlProviderUpdateRequest)
    {
        using var uow = uowFactory.Create();

        var serviceProviderEntity = await GetServiceProvider(uow.ServiceProviderRepository, samlProviderUpdateRequest.ExtendedClientDbId);

        // The snapshot must be taken before the assignments below, which change the tracked entity
        // in place; it becomes the before-state in the result.
        var original = new ServiceProviderWithName(Clone(serviceProviderEntity.ServiceProvider), serviceProviderEntity.Name, serviceProviderEntity.Identifier);

        var provider = serviceProviderEntity.ServiceProvider;
        provider.SignAssertions = samlProviderUpdateRequest.SignAssertions;
        provider.EncryptAssertions = samlProviderUpdateRequest.EncryptAssertions;
        provider.RequireSamlMessageDestination = samlProviderUpdateRequest.RequireSamlMessageDestination;
        provider.AllowIdpInitiatedSso = samlProviderUpdateRequest.AllowIdpInitiatedSso;
        provider.RequireAuthenticationRequestsSigned = samlProviderUpdateRequest.RequireAuthenticationRequestsSigned;
        provider.NameIdentifierFormat = samlProviderUpdateRequest.NameIdentifierFormat;
        provider.ArtifactDeliveryBindingType = samlProviderUpdateRequest.ArtifactDeliveryBindingType;
        provider.RequireSignedArtifactResponses = samlProviderUpdateRequest.RequireSignedArtifactResponses;
        provider.RequireSignedArtifactResolveRequests = samlProviderUpdateRequest.RequireSignedArtifactResolveRequests;

        // The three service lists are replaced wholesale with fresh entities built from the
        // request, so any service left out of the request is dropped.
        provider.SingleLogoutServices = samlProviderUpdateRequest.SingleLogoutServices.Select(MapServiceToEntity<SingleLogoutService>).ToList();
        provider.AssertionConsumerServices = samlProviderUpdateRequest.AssertionConsumerServices.Select(MapServiceToEntity<AssertionConsumerService>).ToList();
        provider.ArtifactResolutionServices = samlProviderUpdateRequest.ArtifactResolutionServices.Select(MapServiceToEntity<ArtifactResolutionService>).ToList();

        // Mappings are stored sorted by original claim type; for example a request of {"role":
        // "r", "email": "e"} is stored with email first, then role.
        provider.ClaimsMapping = samlProviderUpdateRequest.ClaimMappings.OrderBy(kvp => kvp.Key).Select(kvp => new SamlClaimMap { OriginalClaimType = kvp.Key, NewClaimType = kvp.Value}).ToList();

        await uow.Commit();
        // Both sides go through mapEntity, so the result compares the pre-change snapshot with the
        // committed entity.
        return new SamlServiceProviderUpdateResult(mapEntity(original), mapEntity(serviceProviderEntity));
    }

    /// <summary>
    /// Replaces any existing encryption certificate; the previous one is decoded from its stored
    /// bytes only so it can be returned, and it stays null when none was set.
    /// </summary>
    public async Task<CertificateUpdateResult> SetEncryptionCertificate(string extendedClientDbId, X509Certificate2 certificate)
    {
        using var uow = uowFactory.Create();
        X509Certificate2? previousCertificate = null;
        var serviceProviderEntity =  await GetServiceProvider(uow.ServiceProviderRepository, extendedClientDbId);
        var encCert = serviceProviderEntity.ServiceProvider.EncryptionCertificate;
        if (encCert != null)
        {
            previousCertificate = X509CertificateLoader.LoadCertificate(encCert);
        }

        serviceProviderEntity.ServiceProvider.EncryptionCertificate = certificate.RawData;
        await uow.Commit();
        return new CertificateUpdateResult(new SamlServiceProvider(serviceProviderEntity), previousCertificate, certificate);
    }

    public async Task<AddCertificateResult> AddSigningCertificate(string extendedClientDbId, X509Certificate2 certificate)
    {
        using var uow = uowFactory.Create();
        var serviceProviderEntity = await GetServiceProvider(uow.ServiceProviderRepository, extendedClientDbId);
        // A duplicate is any stored certificate, decoded from its bytes, that equals the new one
        // under X509Certificate equality, which compares issuer and serial number; the throw comes
        // before anything is added or committed.
        if (serviceProviderEntity.ServiceProvider.SigningCertificates.Any(x => X509CertificateLoader.LoadCertificate(x.Certificate).Equals(certificate)))
        {
            throw new DuplicateCertificateException();
        }
        serviceProviderEntity.ServiceProvider.SigningCertificates.Add(new SigningCertificate { Certificate = certificate.RawData });
        await uow.Commit();
        return new AddCertificateResult(new SamlServiceProvider(serviceProviderEntity), certificate);
    }

    public async Task<AddCertificateResult> AddSigningCertificates(string extendedClientDbId, List<X509Certificate2> certificates)
    {
        using var uow = uowFactory.Create();
        var serviceProviderEntity = await GetServiceProvider(uow.ServiceProviderRepository, extendedClientDbId);

        // Each certificate is added right after its own check, so a later certificate equal to an
        // earlier one in the same list also counts as a duplicate; a throw leaves the loop before
        // Commit is called.
        foreach (var certificate in certificates)
        {
            if (serviceProviderEntity.ServiceProvider.SigningCertificates.Any(x => X509CertificateLoader.LoadCertificate(x.Certificate).Equals(certificate)))
            {
                throw new DuplicateCertificateException();
            }
            serviceProviderEntity.ServiceProvider.SigningCertificates.Add(new SigningCertificate { Certificate = certificate.RawData });

        }

        
        await uow.Commit();
        // The result reports only the first certificate of the list, or null for an empty list, in
        // which case the commit still runs with nothing added.
        return new AddCertificateResult(new SamlServiceProvider(serviceProviderEntity), certificates.FirstOrDefault());
    }

    public async Task<RemoveCertificateResult> RemoveSigningCertificate(string extendedClientDbId, string thumbprint)
    {
        using var uow = uowFactory.Create();
        var serviceProviderEntity = await GetServiceProvider(uow.ServiceProviderRepository, extendedClientDbId);
        // Removes every stored certificate whose thumbprint equals the argument exactly;
        // Thumbprint yields upper-case hex, so a lower-case argument matches nothing, and a call
        // that matches nothing still commits and returns normally.
        serviceProviderEntity.ServiceProvider.SigningCertificates.RemoveAll(c => X509CertificateLoader.LoadCertificate(c.Certificate).Thumbprint == thumbprint);
        await uow.Commit();
        return new RemoveCertificateResult(new SamlServiceProvider(serviceProviderEntity), thumbprint);
    }

    public async Task<RemoveCertificateResult> RemoveEncryptionCertificate(string extendedClientDbId)
    {
        using var uow = uowFactory.Create();
        // Keeps its initial value when no encryption certificate was stored; otherwise it is
        // replaced by the removed certificate's thumbprint.
        var previousThumbprint = "";
        var serviceProviderEntity = await GetServiceProvider(uow.ServiceProviderRepository, extendedClientDbId);

        if (serviceProviderEntity.ServiceProvider.EncryptionCertificate != null)
        {
            previousThumbprint = X509CertificateLoader.LoadCertificate(serviceProviderEntity.ServiceProvider.EncryptionCertificate).Thumbprint;
        }

        serviceProviderEntity.ServiceProvider.EncryptionCertificate = null;
        await uow.Commit();
        return new RemoveCertificateResult(new SamlServiceProvider(serviceProviderEntity), previousThumbprint);
    }

    /// <summary>
    /// Shared lookup for every write method: a missing provider becomes
    /// NoSuchSamlServiceProviderException naming the id, so callers never receive null.
    /// </summary>
    private async Task<ServiceProviderWithName> GetServiceProvider(Repository.IServiceProviderRepository repository, string clientDatabaseId)
    {
        var serviceProviderEntity = await repository.GetByClientIdWithName(clientDatabaseId) ?? throw new NoSuchSamlServiceProviderException($"{clientDatabaseId} is not a Saml client");
        return serviceProviderEntity;
    }

    /// <summary>
    /// Builds a detached copy in which each service entry is a new object made by CopyService and
    /// the claim-mapping and signing-certificate lists are new lists. Those two lists still hold
    /// the same item objects as the source, which suffices because the update replaces the lists
    /// rather than editing their items.
    /// </summary>
    private static ServiceProvider Clone(ServiceProvider serviceProvider)
    {
        var clone = new ServiceProvider
        {
            EntityId = serviceProvider.EntityId,
            ClaimsMapping = serviceProvider?.ClaimsMapping?.ToList(),
            SignAssertions = serviceProvider.SignAssertions,
            EncryptAssertions = serviceProvider.EncryptAssertions,
            RequireSamlMessageDestination = serviceProvider.RequireSamlMessageDestination,
            AllowIdpInitiatedSso = serviceProvider.AllowIdpInitiatedSso,
            RequireAuthenticationRequestsSigned = serviceProvider.RequireAuthenticationRequestsSigned,
            NameIdentifierFormat = serviceProvider.NameIdentifierFormat,
            ArtifactDeliveryBindingType = serviceProvider.ArtifactDeliveryBindingType,
            RequireSignedArtifactResponses = serviceProvider.RequireSignedArtifactResponses,
            RequireSignedArtifactResolveRequests = serviceProvider.RequireSignedArtifactResolveRequests,
            SigningCertificates = serviceProvider?.SigningCertificates?.ToList(),
            EncryptionCertificate = serviceProvider.EncryptionCertificate,
            SingleLogoutServices = serviceProvider?.SingleLogoutServices?.Select(CopyService)?.ToList(),
            AssertionConsumerServices = serviceProvider?.AssertionConsumerServices?.Select(CopyService)?.ToList(),
            ArtifactResolutionServices = serviceProvider?.ArtifactResolutionServices?.Select(CopyService)?.ToList()
        };

        return clone;
    }

    /// <summary>
    /// Copies only index, binding, location and the default flag into a new entity of the same
    /// type.
    /// </summary>
    private static T CopyService<T>(T sls) where T : Service, new()
    {
        return new T { Index = sls.Index, Binding = sls.Binding, Location = sls.Location, IsDefault = sls.IsDefault };
    }

    /// <summary>
    /// Builds a new entity of the requested service type from a request entry, copying the same
    /// four fields.
    /// </summary>
    private T MapServiceToEntity<T>(ISamlService ls) where T : Service, new()
    {
        return new T { Index = ls.Index, Binding = ls.Binding, IsDefault = ls.IsDefault, Location = ls.Location };
    }
}
