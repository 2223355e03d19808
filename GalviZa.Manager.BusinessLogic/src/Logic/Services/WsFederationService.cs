/*
 * Adds WS-Federation relying-party handling to the create, delete and clone steps that
 * ClientServiceTemplate leaves open. Each override works through the unit of work it is handed and
 * links a RelyingParty to its client by setting the Realm to the client id. When a repository call
 * fails, its errors are replaced by an error with this service's own description.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using Microsoft.AspNetCore.Identity;
using Cydetra.WsFederation.EntityFramework.Mappers;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities;
using Cydetra.WsFederation.EntityFramework.Entities;
using GalviZa.Manager.BusinessLogic.Models.Clients;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
    /// <summary>
    /// The WS-Federation Clients Service
    /// </summary>
    public class WsFederationService : ClientServiceTemplate
    {
        /// <summary>
        /// Every dependency goes unchanged to the template base.
        /// </summary>
        public WsFederationService(
            IUnitOfWorkFactory factory, 
            IValidator<Client> clientValidator,
            IMapper<NewGenericWizardClient, Client> genericClientMapper,
            ILookupNormalizer normalizer,
            ILicenseValidationService licensingService) : base(factory, clientValidator, genericClientMapper, normalizer, licensingService)
        {
        }

        protected override async Task<IdentityResult> SpecializedCreate(IUnitOfWork uow, NewGenericWizardClient client)
        {
            // A client that is not a NewWsFedWizardClient makes this cast throw
            // InvalidCastException.
            NewWsFedWizardClient wsFedClient = (NewWsFedWizardClient) client;

            RelyingParty entity = new RelyingParty()
            {
                Realm = wsFedClient.ClientId
            };
            // Only the realm is set here; the new entity keeps its default values for every other
            // relying-party setting.
            var identityResult = await uow.RelyingPartyRepository.Add(entity);

            if (!identityResult.Succeeded)
            {
                // The repository's own errors are dropped in favour of one message naming the
                // client.
                return IdentityResult.Failed(new IdentityError()
                {
                    Description = "Failed to create Relying Party on Client with client name " + client.ClientName
                });
            }

            return identityResult;
        }

        protected override async Task<IdentityResult> SpecializedDelete(IUnitOfWork uow, string clientId)
        {
            // A client with no relying party counts as success, since there is nothing to remove.
            RelyingParty existingRp = await uow.RelyingPartyRepository.GetByClientId(clientId);
            
            if (existingRp == null)
            {
                return IdentityResult.Success;
            }
            
            // The removal goes through the handed unit of work, and no commit happens in this
            // method.
            var identityResult = await uow.RelyingPartyRepository.Delete(existingRp);

            if (!identityResult.Succeeded)
            {
                return IdentityResult.Failed(new IdentityError()
                {
                    Description = "Failed to delete Relying Party for Client with client id " + clientId
                });
            }

            return identityResult;
        }

        protected override async Task<IdentityResult> SpecializedClone(IUnitOfWork uow, string existingClientId,
            Client clonedClient, CloneClientOptions options)
        {
            // Copies every relying-party setting from the source, then only the realm is changed
            // to the new client id so the copy links to the clone. A source without a relying
            // party has nothing to copy.
            var wsFedRp = RelyingPartyMappers.ToModel(await uow.RelyingPartyRepository.GetByClientId(existingClientId));
            if (wsFedRp == null)
            {
                return IdentityResult.Success;
            }

            // For example, cloning client a into b adds a relying party with Realm b that carries
            // a's other settings.
            wsFedRp.Realm = clonedClient.ClientId;
            
            var identityResult = await uow.RelyingPartyRepository.Add(wsFedRp.ToEntity());

            // The error names the source client id, not the new one.
            if (!identityResult.Succeeded)
            {
                return IdentityResult.Failed(new IdentityError()
                {
                    Description = $"Failed to create cloned Relying Party when cloning client {existingClientId}"
                });
            }

            return identityResult;
        }
    }
}
