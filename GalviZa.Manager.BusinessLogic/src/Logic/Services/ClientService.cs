/*
 * Provides a concrete client service on top of ClientServiceTemplate. The constructor passes every
 * dependency unchanged to the base class. The create, delete and clone hooks do no work of their
 * own: each returns a completed success result without using the unit of work or its arguments.
 */
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;
using AutoMapper;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace GalviZa.Manager.BusinessLogic.Logic.Services;

public class ClientService : ClientServiceTemplate
{
    /// <summary>
    /// Keeps no state of its own; validation, mapping, normalization and licensing are handled by
    /// the base class that receives these objects.
    /// </summary>
    public ClientService(Interfaces.IdentityServer.IUnitOfWorkFactory factory, IValidator<Entities.Services.Client> clientValidator, IMapper<GalviZa.Manager.BusinessLogic.Models.Clients.NewGenericWizardClient, Entities.Services.Client> genericClientMapper, ILookupNormalizer normalizer, Licensing.ILicenseValidationService licensingService)
        : base(factory, clientValidator, genericClientMapper, normalizer, licensingService)
    {

    }

    /// <summary>
    /// Task.FromResult returns an already completed task, so this hook finishes at once and needs
    /// no async.
    /// </summary>
    protected override Task<IdentityResult> SpecializedCreate(Interfaces.IdentityServer.IUnitOfWork uow, GalviZa.Manager.BusinessLogic.Models.Clients.NewGenericWizardClient client)
    {
        return Task.FromResult(IdentityResult.Success);
    }

    protected override Task<IdentityResult> SpecializedDelete(Interfaces.IdentityServer.IUnitOfWork uow, string clientId)
    {
        return Task.FromResult(IdentityResult.Success);
    }

    /// <summary>
    /// The cloned client and options are left unchanged here.
    /// </summary>
    protected override Task<IdentityResult> SpecializedClone(Interfaces.IdentityServer.IUnitOfWork uow, string existingClientId, Entities.Services.Client clonedClient, Entities.CloneClientOptions options)
    {
        return Task.FromResult(IdentityResult.Success);
    }
}
