/*
 * Supplies the SAML-specific create, delete and clone steps for the shared client service
 * template, keeping one service-provider record per client with the client id as its EntityId.
 * Each step first asks the database validator whether SAML storage is supported. If it is not, the
 * step returns the SamlCompatibility error without touching the repository. Otherwise it works
 * inside the unit of work passed in, never commits itself, and reports repository failures as
 * IdentityResult failures with a fixed description instead of throwing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Duende.IdentityServer.Extensions;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using GalviZa.Manager.BusinessLogic.Models.Clients;
using Microsoft.AspNetCore.Identity;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Mappers;
using System;
using ServiceProviderEntity = Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities.ServiceProvider;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
    public class SamlClientService : ClientServiceTemplate
    {
        private readonly IUnitOfWorkFactory uowFactory;
        private readonly IDatabaseValidator databaseValidator;

        public SamlClientService(
            IUnitOfWorkFactory uowFactory,
            IValidator<Client> clientValidator,
            IMapper<NewGenericWizardClient, Client> genericClientMapper,
            ILookupNormalizer normalizer,
            ILicenseValidationService licensingService,
            IDatabaseValidator databaseValidator) : base(uowFactory, clientValidator, genericClientMapper, normalizer, licensingService)
        {
            this.uowFactory = uowFactory ?? throw new ArgumentNullException(nameof(uowFactory));
            this.databaseValidator = databaseValidator ?? throw new ArgumentNullException(nameof(databaseValidator));
        }



        protected override async Task<IdentityResult> SpecializedCreate(IUnitOfWork uow, NewGenericWizardClient client)
        {
            // The capability check runs before the cast, so on a database without SAML support the
            // call fails with the compatibility error before anything is built or added.
            if (!databaseValidator.IsSamlCapable())
            {
                return IdentityResult.Failed(ErrorCodeConstants.DatabaseErrors.SamlCompatibility);
            }
            // Throws InvalidCastException if the template hands over any client type other than
            // NewSamlWizardClient.
            var newSamlClient = (NewSamlWizardClient)client;
            // The collections start empty so the endpoint Add calls below have a list to add to.
            // The artifact delivery binding is always HTTP-Redirect, independent of the wizard
            // input.
            var serviceProvider = new ServiceProviderEntity
            {
                EntityId = newSamlClient.ClientId,
                AssertionConsumerServices = new List<AssertionConsumerService>(),
                SingleLogoutServices = new List<SingleLogoutService>(),
                ArtifactResolutionServices = new List<ArtifactResolutionService>(),
                ArtifactDeliveryBindingType = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect"
            };

            // The ACS endpoint is always added and flagged as default, so each provider created
            // here has exactly one, default ACS.
            serviceProvider.AssertionConsumerServices.Add(new AssertionConsumerService
            {
                ServiceProvider = serviceProvider,
                IsDefault = true,
                Binding = newSamlClient.ACSBindingType,
                Location = newSamlClient.ACSEndpoint,
                Index = newSamlClient.ACSEndpointIndex,
            });

            // A null or empty SLO endpoint skips the entry entirely, and the SLO binding and index
            // are then ignored.
            if (!newSamlClient.SLOEndpoint.IsNullOrEmpty())
            {
                serviceProvider.SingleLogoutServices.Add(new SingleLogoutService
                {
                    ServiceProvider = serviceProvider,
                    Binding = newSamlClient.SLOBindingType,
                    Location = newSamlClient.SLOEndpoint,
                    Index = newSamlClient.SLOEndpointIndex,
                });
            }

            // The artifact-resolution endpoint follows the same rule as SLO: it is added only when
            // the endpoint is non-empty.
            if (!newSamlClient.ARSEndpoint.IsNullOrEmpty())
            {
                serviceProvider.ArtifactResolutionServices.Add(new ArtifactResolutionService
                {
                    ServiceProvider = serviceProvider,
                    Binding = newSamlClient.ARSBindingType,
                    Location = newSamlClient.ARSEndpoint,
                    Index = newSamlClient.ARSEndpointIndex,
                });
            }


            var result = await uow.ServiceProviderRepository.Add(serviceProvider);
            // The repository's errors are discarded in favour of one message that names the
            // client.
            if (!result.Succeeded)
            {
                return IdentityResult.Failed(new IdentityError() { Description = "Failed to create ACS Endpoint on Client with client name " + client.ClientName });
            }

            return result;
        }

        protected override async Task<IdentityResult> SpecializedDelete(IUnitOfWork uow, string clientId)
        {
            // Returning failure here means a non-SAML database blocks the delete, unlike a merely
            // missing record, which yields Success below.
            if (!databaseValidator.IsSamlCapable())
            {
                return IdentityResult.Failed(ErrorCodeConstants.DatabaseErrors.SamlCompatibility);
            }
            var entity = await uow.ServiceProviderRepository.GetByClientId(clientId);
            // A client with no service-provider record is treated as already clean and gets
            // Success.
            if (entity != null)
            {
                var result = await uow.ServiceProviderRepository.Delete(entity);
                if (!result.Succeeded)
                {
                    return IdentityResult.Failed(new IdentityError() { Description = "Failed to Delete endpoint on client" });
                }
            }
            return IdentityResult.Success;
        }

        protected override async Task<IdentityResult> SpecializedClone(IUnitOfWork uow, string existingClientId, Client clonedClient, CloneClientOptions options)
        {
            if (!databaseValidator.IsSamlCapable())
            {
                return IdentityResult.Failed(ErrorCodeConstants.DatabaseErrors.SamlCompatibility);
            }

            // ToModel produces a detached copy. EntityId and certificate edits therefore land on
            // the copy and leave the loaded source entity as it was.
            var serviceProvider = (await uow.ServiceProviderRepository.GetByClientId(existingClientId)).ToModel();
            serviceProvider.EntityId = clonedClient.ClientId;
            // When certificates are not cloned, both the encryption certificate and the signing
            // certificates are cleared on the copy.
            if (!options.CloneCerts)
            {
                serviceProvider.EncryptionCertificate = null;
                serviceProvider.SigningCertificates = null;
            }
            // ToEntity turns the edited model back into a new entity, stored as a separate record
            // for the cloned client.
            var result = await uow.ServiceProviderRepository.Add(serviceProvider.ToEntity());
            if (!result.Succeeded)
            {
                return IdentityResult.Failed(new IdentityError() { Description = "Failed to create cloned Service Provider when cloning client " + existingClientId });
            }
            return result;
        }
    }
}
