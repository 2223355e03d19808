/*
 * Supplies the WS-Federation relying-party steps for ClientServiceTemplate by overriding its
 * create, delete and clone hooks. Each hook receives a unit of work from its caller and works only
 * through its RelyingPartyRepository. None of them calls Commit, so saving is left to the code
 * that owns that unit. Repository failures are turned into a single IdentityError that names the
 * client, while a missing relying party on delete or clone counts as success.
 */
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using GalviZa.Manager.BusinessLogic.Models.Clients;
using Microsoft.AspNetCore.Identity;
using Cydetra.WsFederation.EntityFramework.Entities;
using Cydetra.WsFederation.EntityFramework.Mappers;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Services;

public class WsFederationService : ClientServiceTemplate
{
    /// <summary>
    /// Forwards every dependency unchanged to the base class; the service keeps no state of its
    /// own.
    /// </summary>
    public WsFederationService(
        IUnitOfWorkFactory factory,
        IValidator<Client> clientValidator,
        IMapper<NewGenericWizardClient, Client> genericClientMapper,
        ILookupNormalizer normalizer,
        ILicenseValidationService licensingService)
        : base(factory, clientValidator, genericClientMapper, normalizer, licensingService)
    {
    }

    protected override async Task<IdentityResult> SpecializedCreate(IUnitOfWork uow, NewGenericWizardClient client)
    {
        // Throws InvalidCastException unless the caller passes a NewWsFedWizardClient, so this
        // service must only be handed WS-Federation wizard clients.
        var wsFedClient = (NewWsFedWizardClient)client;

        var relyingParty = new RelyingParty()
        {
            Realm = wsFedClient.ClientId
        };

        var result = await uow.RelyingPartyRepository.Add(relyingParty);

        if (!result.Succeeded)
        {
            // The repository's own errors are replaced by this one description.
            return IdentityResult.Failed(new IdentityError()
            {
                Description = $"Failed to create Relying Party on Client with client name {client.ClientName}"
            });
        }

        return result;
    }

    protected override async Task<IdentityResult> SpecializedDelete(IUnitOfWork uow, string clientId)
    {
        var relyingParty = await uow.RelyingPartyRepository.GetByClientId(clientId);

        // Returning Success here keeps the deletion of a client without a relying party from
        // failing.
        if (relyingParty == null)
        {
            return IdentityResult.Success;
        }

        var result = await uow.RelyingPartyRepository.Delete(relyingParty);

        if (!result.Succeeded)
        {
            return IdentityResult.Failed(new IdentityError()
            {
                Description = $"Failed to delete Relying Party for Client with client id {clientId}"
            });
        }

        return result;
    }

    protected override async Task<IdentityResult> SpecializedClone(IUnitOfWork uow, string existingClientId, Client clonedClient, CloneClientOptions options)
    {
        // Copies every relying-party setting from the source client; a source client without a
        // relying party has nothing to copy.
        var existingRelyingParty = await uow.RelyingPartyRepository.GetByClientId(existingClientId);

        if (existingRelyingParty == null)
        {
            return IdentityResult.Success;
        }

        var relyingParty = RelyingPartyMappers.ToModel(existingRelyingParty);

        // Overwrites the realm copied from the source so the new relying party carries the cloned
        // client's id, as SpecializedCreate does for new clients.
        relyingParty.Realm = clonedClient.ClientId;

        var result = await uow.RelyingPartyRepository.Add(relyingParty.ToEntity());

        if (!result.Succeeded)
        {
            return IdentityResult.Failed(new IdentityError()
            {
                Description = $"Failed to create cloned Relying Party when cloning client {existingClientId}"
            });
        }

        return result;
    }
}
