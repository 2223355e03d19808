/*
 * Supplies the SAML-specific create, delete and clone steps for the shared client service
 * template, storing one service-provider record whose EntityId is the client id. Each method works
 * inside the unit of work it is handed and never calls Commit itself. Repository failures are
 * reported as IdentityResult failures with a fixed description rather than thrown.
 */
using System.Threading.Tasks;
using Duende.IdentityServer.Extensions;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using Microsoft.AspNetCore.Identity;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Mappers;
using Client = GalviZa.Manager.BusinessLogic.Entities.Services.Client;

namespace GalviZa.Manager.BusinessLogic.Logic.Services;

public class SamlClientService : ClientServiceTemplate
{
    private readonly IUnitOfWorkFactory uowFactory;

    public SamlClientService(IUnitOfWorkFactory uowFactory,
        IValidator<Client> clientValidator,
        IMapper<NewGenericWizardClient, Client> genericClientMapper,
        ILookupNormalizer normalizer,
        ILicenseValidationService licensingService)
        : base(uowFactory, clientValidator, genericClientMapper, normalizer, licensingService)
    {
        this.uowFactory = uowFactory;
    }

    protected override async Task<IdentityResult> SpecializedCreate(IUnitOfWork uow, NewGenericWizardClient client)
    {
        // The cast assumes the template passes a NewSamlWizardClient, and any other subtype throws
        // InvalidCastException here.
        var newSamlClient = (NewSamlWizardClient)client;
        // The empty collections are created up front so the Add calls below have a list to add to.
        // Artifact delivery is fixed to the HTTP-Redirect binding whatever the wizard input holds.
        var newSP = new ServiceProvider
        {
            EntityId = newSamlClient.ClientId,
            AssertionConsumerServices = [],
            SingleLogoutServices = [],
            ArtifactResolutionServices = [],
            ArtifactDeliveryBindingType = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect"
        };

        // The ACS endpoint is added unconditionally and marked default, so each provider created
        // here starts with exactly one, default ACS.
        newSP.AssertionConsumerServices.Add(new AssertionConsumerService
        {
            ServiceProvider = newSP,
            IsDefault = true,
            Binding = newSamlClient.ACSBindingType,
            Location = newSamlClient.ACSEndpoint,
            Index = newSamlClient.ACSEndpointIndex
        });

        // SLO and artifact-resolution endpoints are optional. A null or empty endpoint leaves that
        // collection empty, and its binding and index inputs are ignored.
        if (!newSamlClient.SLOEndpoint.IsNullOrEmpty())
        {
            newSP.SingleLogoutServices.Add(new SingleLogoutService
            {
                ServiceProvider = newSP,
                Binding = newSamlClient.SLOBindingType,
                Location = newSamlClient.SLOEndpoint,
                Index = newSamlClient.SLOEndpointIndex
            });
        }

        if (!newSamlClient.ARSEndpoint.IsNullOrEmpty())
        {
            newSP.ArtifactResolutionServices.Add(new ArtifactResolutionService
            {
                ServiceProvider = newSP,
                Binding = newSamlClient.ARSBindingType,
                Location = newSamlClient.ARSEndpoint,
                Index = newSamlClient.ARSEndpointIndex
            });
        }

        var result = await uow.ServiceProviderRepository.Add(newSP);

        // The repository's own errors are dropped and replaced by a single message naming the
        // client.
        if (!result.Succeeded) return IdentityResult.Failed(new IdentityError { Description = $"Failed to create ACS Endpoint on Client with client name {client.ClientName}" });

        return result;
    }

    protected override async Task<IdentityResult?> SpecializedDelete(IUnitOfWork uow, string? clientId)
    {
        // A client with no service provider yields Success, so this step does nothing for it.
        var endpoint = await uow.ServiceProviderRepository.GetByClientId(clientId);
        if (endpoint != null)
        {
            var commit = await uow.ServiceProviderRepository.Delete(endpoint);
            if (!commit.Succeeded) return IdentityResult.Failed(new IdentityError { Description = "Failed to Delete endpoint on client" });
        }

        return IdentityResult.Success;
    }

    protected override async Task<IdentityResult?> SpecializedClone(IUnitOfWork uow, string existingClientId, Client clonedClient, CloneClientOptions options)
    {
        // Loads the source record and maps it to its model form. The EntityId and certificate
        // changes below apply to that copy, not to the loaded entity.
        var sp = ServiceProviderMappers.ToModel(await uow.ServiceProviderRepository.GetByClientId(existingClientId));
        sp.EntityId = clonedClient.ClientId;

        // Without CloneCerts, the clone gets neither the encryption certificate nor the signing
        // certificates of the source.
        if (!options.CloneCerts)
        {
            sp.EncryptionCertificate = null;
            sp.SigningCertificates = null;
        }

        // ToEntity builds a new entity from the edited model, which is added as a separate record
        // under the cloned client's id.
        var result = await uow.ServiceProviderRepository.Add(sp.ToEntity());

        if (!result.Succeeded)
            return IdentityResult.Failed(new IdentityError
            {
                Description = $"Failed to create cloned Service Provider when cloning client {existingClientId}"
            });

        return result;
    }
}
