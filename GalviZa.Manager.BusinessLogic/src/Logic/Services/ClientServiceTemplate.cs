using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using GalviZa.Manager.BusinessLogic.Logic.Services.Clients;
using GalviZa.Manager.BusinessLogic.Models.Clients;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services;

/// <summary>
/// The steps every client type shares. Create, delete and clone run in one unit of work with the
/// type's own step (SpecializedCreate, SpecializedDelete, SpecializedClone) and are committed only
/// when every step succeeded.
/// </summary>
public abstract class ClientServiceTemplate : IClientService
{
    private readonly IUnitOfWorkFactory factory;
    private readonly IValidator<Client> clientValidator;
    private readonly IMapper<NewGenericWizardClient, Client> genericClientMapper;
    private readonly ILookupNormalizer normalizer;
    private readonly ILicenseValidationService licensingService;

    protected ClientServiceTemplate(IUnitOfWorkFactory factory, IValidator<Client> clientValidator,
        IMapper<NewGenericWizardClient, Client> genericClientMapper, ILookupNormalizer normalizer,
        ILicenseValidationService licensingService)
    {
        this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
        this.clientValidator = clientValidator ?? throw new ArgumentNullException(nameof(clientValidator));
        this.genericClientMapper = genericClientMapper ?? throw new ArgumentNullException(nameof(genericClientMapper));
        this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        this.licensingService = licensingService ?? throw new ArgumentNullException(nameof(licensingService));
    }

    protected abstract Task<IdentityResult> SpecializedCreate(IUnitOfWork uow, NewGenericWizardClient client);

    protected abstract Task<IdentityResult> SpecializedDelete(IUnitOfWork uow, string clientId);

    protected abstract Task<IdentityResult> SpecializedClone(IUnitOfWork uow, string existingClientId, Client clonedClient, CloneClientOptions options);

    public async Task<IdentityResult> WizardCreate(NewGenericWizardClient client)
    {
        ArgumentNullException.ThrowIfNull(client);

        // The template's mapper decides which settings (secrets among them) the client type takes.
        var newClient = genericClientMapper.Map(client);

        // The unit of work is disposed when the method returns; an early failure disposes it
        // without a commit.
        using var uow = factory.Create();
        // CanAdd checks the mapped client, not the wizard input.
        var result = await CanAdd(uow, newClient);
        if (!result.Succeeded)
        {
            return result;
        }

        // The shared Add runs before SpecializedCreate, so the type step works in the same unit of
        // work after the client is added.
        return await Run(uow,
            () => uow.ClientRepository.Add(newClient),
            () => SpecializedCreate(uow, client));
    }

    public async Task<IdentityResult> Update(Client client)
    {
        ArgumentNullException.ThrowIfNull(client);

        // Validation runs before the unit of work is opened, so an invalid client never reaches
        // the repository.
        var result = await clientValidator.Validate(client);
        if (!result.Succeeded)
        {
            return result;
        }

        using var uow = factory.Create();
        var sameName = await uow.ClientRepository.GetByNormalizedClientName(normalizer.NormalizeName(client.ClientName));
        // A match with the same ClientId is the client itself, so keeping its current name passes.
        // Update makes no quota or client id check.
        if (sameName != null && sameName.ClientId != client.ClientId)
        {
            return Failed(ErrorCodeConstants.ClientErrors.ClientNameConflict, $"A client named {client.ClientName} already exists");
        }

        return await Run(uow, () => uow.ClientRepository.Update(client));
    }

    public async Task<IdentityResult> Delete(string clientId)
    {
        // The type's own delete runs before the shared delete, and no existence check is made
        // first.
        ArgumentNullException.ThrowIfNull(clientId);

        using var uow = factory.Create();
        return await Run(uow,
            () => SpecializedDelete(uow, clientId),
            () => uow.ClientRepository.Delete(clientId));
    }

    public async Task<IdentityResult> Clone(string existingClientId, string clientId, string clientName, CloneClientOptions options)
    {
        // Only options is checked for null; the ids and name go on to the repository as given.
        ArgumentNullException.ThrowIfNull(options);

        using var uow = factory.Create();
        var clone = await uow.ClientRepository.GetByClientId(existingClientId);
        if (clone == null)
        {
            // The error code is the parameter name, not one of the ErrorCodeConstants codes.
            return Failed(nameof(existingClientId), $"No client {existingClientId}");
        }

        // The stored client is read into a new object: it becomes the clone under a new id, and keeps
        // the stored (already hashed) secrets only when asked to.
        clone.Id = Guid.NewGuid().ToString();
        clone.ClientId = clientId;
        clone.ClientName = clientName;
        clone.ClientSecrets = options.CloneSecrets
            ? clone.ClientSecrets?.Select(x => x.ToClonedClientSecret()).ToList() ?? new List<Secret>()
            : new List<Secret>();

        // CanAdd runs after the id and name are replaced, so validation and the uniqueness checks
        // see the new values.
        var result = await CanAdd(uow, clone);
        if (!result.Succeeded)
        {
            return result;
        }

        return await Run(uow,
            () => uow.ClientRepository.AddWithoutHashingSecrets(clone),
            () => SpecializedClone(uow, existingClientId, clone, options));
    }

    public async Task<Client> GetById(string id)
    {
        // Each read opens its own unit of work and never commits.
        using var uow = factory.Create();
        return await uow.ClientRepository.GetById(id);
    }

    public async Task<Client> GetByClientId(string clientId)
    {
        using var uow = factory.Create();
        return await uow.ClientRepository.GetByClientId(clientId);
    }

    public async Task<Client> GetByIdOrClientId(string id)
    {
        using var uow = factory.Create();
        return await uow.ClientRepository.GetByIdOrClientId(id);
    }

    /// <summary>
    /// One page of clients whose id or name starts with the given name (all clients without one).
    /// </summary>
    public async Task<PagedResult<Client>> Get(Pagination pagination, string name = null)
    {
        // A null pagination uses a default Pagination, which is also echoed in the result.
        pagination ??= new Pagination();
        using var uow = factory.Create();
        var (total, clients) = await uow.ClientRepository.FindClients(new ClientsSearch
        {
            ToMatch = string.IsNullOrWhiteSpace(name) ? null : normalizer.NormalizeName(name),
            Pagination = pagination
        });

        return new PagedResult<Client>(pagination)
        {
            Results = clients.ToList(),
            TotalCount = total
        };
    }

    /// <summary>
    /// A new client must be valid, within the licence's client quota, and unique by client id and name.
    /// </summary>
    private async Task<IdentityResult> CanAdd(IUnitOfWork uow, Client client)
    {
        var result = await clientValidator.Validate(client);
        if (!result.Succeeded)
        {
            return result;
        }

        // The quota is checked for one more client before uniqueness, so a full quota reports
        // QuotaReached even for a duplicate id.
        if (!await licensingService.IsWithinClientQuota(1))
        {
            return Failed(ErrorCodeConstants.ClientErrors.QuotaReached, "The client quota has been reached");
        }

        if (await uow.ClientRepository.GetByClientId(client.ClientId) != null)
        {
            return Failed(ErrorCodeConstants.ClientErrors.ClientIdConflict, $"A client with id {client.ClientId} already exists");
        }

        if (await uow.ClientRepository.GetByNormalizedClientName(normalizer.NormalizeName(client.ClientName)) != null)
        {
            return Failed(ErrorCodeConstants.ClientErrors.ClientNameConflict, $"A client named {client.ClientName} already exists");
        }

        return IdentityResult.Success;
    }

    /// <summary>
    /// Runs the steps in order, stops at the first failure (nothing is committed then), else commits.
    /// </summary>
    private static async Task<IdentityResult> Run(IUnitOfWork uow, params Func<Task<IdentityResult>>[] steps)
    {
        foreach (var step in steps)
        {
            var result = await step();
            if (!result.Succeeded)
            {
                return result;
            }
        }

        return await uow.Commit();
    }

    private static IdentityResult Failed(string code, string description) =>
        IdentityResult.Failed(new IdentityError { Code = code, Description = description });
}
