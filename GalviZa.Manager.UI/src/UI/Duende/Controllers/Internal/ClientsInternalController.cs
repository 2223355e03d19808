using GalviZa.Manager.Auditing;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using GalviZa.Manager.Api.Controllers;
using GalviZa.Manager.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using CYDETRA.Audit;

namespace GalviZa.Manager.UI.Duende.Controllers.Internal;

/// <summary>
/// The clients' work behind ClientsController: each action checks permission, calls the client
/// service and records one audit event before returning. A client is found by its database id or
/// its ClientId.
/// </summary>
// Reached through its interface only, not routed (the UI controller serves the routes).
[NonController]
public class ClientsInternalController(
    IClientServiceFactory serviceFactory, IRecordAuditEventsService audit, IAuditDescriptionService descriptionService, IAuthorizationHandler authorizationHandler, TimeProvider timeProvider) : ControllerBase, IClientsInternalController
{
    private readonly IClientServiceFactory serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
    private readonly IRecordAuditEventsService audit = audit ?? throw new ArgumentNullException(nameof(audit));
    private readonly IAuditDescriptionService descriptionService = descriptionService ?? throw new ArgumentNullException(nameof(descriptionService));
    private readonly IAuthorizationHandler authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
    private readonly TimeProvider timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));

    /// <summary>
    /// Steps run in this order: null check, permission, model state, create. An unauthorised caller
    /// therefore gets 401 even when the input is invalid.
    /// </summary>
    public async Task<IActionResult> Create(CreateClientDto client)
    {
        if (client is null)
        {
            audit.RecordFailure(AuditActions.ActionCreateClient, AuditableResourceType.Client);
            return BadRequest("Client cannot be null");
        }

        // Permission is judged on a blank client of the requested type, so rules that depend on
        // the type apply before anything is created.
        var auth = await authorizationHandler.CanCreate(new DuendeClient(client.ClientType));
        if (!auth.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(AuditActions.ActionCreateClient, AuditableResourceType.Client, "", client.ClientName);
            return Unauthorized(auth.FailureAdvice);
        }

        if (!ModelState.IsValid)
        {
            audit.RecordFailure(AuditActions.ActionCreateClient, AuditableResourceType.Client, "", client.ClientName);
            return BadRequest(ErrorDto.FromModelState(ModelState));
        }

        var service = serviceFactory.Create(client.ClientType);
        var result = await service.WizardCreate(client.ToNewGenericWizardClient());
        if (!result.Succeeded)
        {
            audit.RecordFailure(AuditActions.ActionCreateClient, AuditableResourceType.Client, "", client.ClientName);
            // A QuotaReached error gets its own result. Any other errors are returned together as
            // a bad request.
            var quota = result.Errors.FirstOrDefault(x => x.Code == "QuotaReached");
            return quota != null ? new QuotaReachedResult(quota.Description) : BadRequest(ErrorDto.FromIdentityResult(result));
        }

        // The new client is read back by ClientId to get the database id used in the audit record
        // and the Location header.
        var created = await service.GetByClientId(client.ClientId);
        audit.RecordSuccess(AuditActions.ActionCreateClient, AuditableResourceType.Client, created.Id, created.ClientName,
            new FormattedString(AuditDescriptions.SuccessCreateClient, audit.GetResourceActor().DisplayName, created.ClientName, descriptionService.BuildCreateDescription(client)));
        return CreatedAtAction(nameof(GetById), "Clients", new { id = created.Id }, created.ToDto());
    }

    public async Task<IActionResult> Clone(string id, CloneClientDto cloneClientDto)
    {
        if (string.IsNullOrWhiteSpace(id) || cloneClientDto is null || string.IsNullOrWhiteSpace(cloneClientDto.ClientId))
        {
            audit.RecordFailure(AuditActions.ActionCloneClient, AuditableResourceType.Client, id, "");
            return BadRequest("The client to clone and the new ClientId are required");
        }

        var service = serviceFactory.Create();
        var existing = await service.GetByIdOrClientId(id);
        // When no client matches, permission is still checked against an empty client. An
        // unauthorised caller therefore gets 401 whether or not the id exists, and only an
        // authorised caller sees 404. Delete, GetById, Update and the secret actions follow the
        // same order.
        var auth = await authorizationHandler.CanCreate(existing ?? new DuendeClient());
        if (!auth.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(AuditActions.ActionCloneClient, AuditableResourceType.Client, id, existing?.ClientName);
            return Unauthorized(auth.FailureAdvice);
        }

        if (existing is null)
        {
            audit.RecordFailure(AuditActions.ActionCloneClient, AuditableResourceType.Client, id, "");
            return NotFound();
        }

        var options = new CloneClientOptions { CloneSecrets = cloneClientDto.CloneSecrets, CloneCerts = cloneClientDto.CloneCerts };
        // Without a new display name, the clone is named after its new ClientId.
        var clientName = cloneClientDto.ClientName ?? cloneClientDto.ClientId;
        // The clone runs through the service for the source client's type. The read-back below
        // uses the untyped service.
        var result = await serviceFactory.Create(existing.ClientType).Clone(existing.ClientId, cloneClientDto.ClientId, clientName, options);
        if (!result.Succeeded)
        {
            audit.RecordFailure(AuditActions.ActionCloneClient, AuditableResourceType.Client, existing.Id, existing.ClientName);
            var quota = result.Errors.FirstOrDefault(x => x.Code == "QuotaReached");
            return quota != null ? new QuotaReachedResult(quota.Description) : BadRequest(ErrorDto.FromIdentityResult(result));
        }

        var clone = await service.GetByClientId(cloneClientDto.ClientId);
        audit.RecordSuccess(AuditActions.ActionCloneClient, AuditableResourceType.Client, clone.Id, clone.ClientName,
            new FormattedString(AuditDescriptions.SuccessClonedClient, audit.GetResourceActor().DisplayName, existing.ClientName, clone.ClientName));
        return CreatedAtAction(nameof(GetById), "Clients", new { id = clone.Id }, clone.ToDto());
    }

    public async Task<IActionResult> Delete(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            audit.RecordFailure(AuditActions.ActionDeleteClient, AuditableResourceType.Client);
            return BadRequest("id cannot be null");
        }

        var service = serviceFactory.Create();
        var found = await service.GetByIdOrClientId(id);
        var auth = await authorizationHandler.CanDelete(found ?? new DuendeClient());
        if (!auth.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(AuditActions.ActionDeleteClient, AuditableResourceType.Client, id, found?.ClientName);
            return Unauthorized(auth.FailureAdvice);
        }

        if (found is null)
        {
            audit.RecordFailure(AuditActions.ActionDeleteClient, AuditableResourceType.Client, id, "",
                new FormattedString(AuditDescriptions.FailureDeleteClientDoesntExist, audit.GetResourceActor().DisplayName, id));
            // Deleting a client that is not there still answers 204, so repeating a delete gets
            // the same response, but the attempt is audited as a failure.
            return NoContent();
        }

        var result = await serviceFactory.Create(found.ClientType).Delete(found.ClientId);
        if (!result.Succeeded)
        {
            audit.RecordFailure(AuditActions.ActionDeleteClient, AuditableResourceType.Client, found.Id, found.ClientName);
            return BadRequest(ErrorDto.FromIdentityResult(result));
        }

        audit.RecordSuccess(AuditActions.ActionDeleteClient, AuditableResourceType.Client, found.Id, found.ClientName,
            new FormattedString(AuditDescriptions.SuccessDeleteClient, audit.GetResourceActor().DisplayName, found.ClientName));
        return NoContent();
    }

    public async Task<IActionResult> GetById(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            audit.RecordFailure(AuditActions.ActionGetClientById, AuditableResourceType.Client);
            return BadRequest("id cannot be null");
        }

        var found = await serviceFactory.Create().GetByIdOrClientId(id);
        var auth = await authorizationHandler.CanView(found ?? new DuendeClient());
        if (!auth.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(AuditActions.ActionGetClientById, AuditableResourceType.Client, id, found?.ClientName);
            return Unauthorized(auth.FailureAdvice);
        }

        if (found is null)
        {
            audit.RecordFailure(AuditActions.ActionGetClientById, AuditableResourceType.Client, id, "");
            return NotFound();
        }

        audit.RecordSuccess(AuditActions.ActionGetClientById, AuditableResourceType.Client, found.Id, found.ClientName,
            new FormattedString(AuditDescriptions.SuccessGetClientById, audit.GetResourceActor().DisplayName, found.ClientName));
        return Ok(found.ToDto());
    }

    public async Task<IActionResult> Get(int page = 1, int pageSize = 25, string? name = null)
    {
        // The list is authorised against an empty client, so no rule tied to a particular client
        // applies. Page and page size go to Pagination as given.
        var auth = await authorizationHandler.CanView(new DuendeClient());
        if (!auth.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(AuditActions.ActionGetClient, AuditableResourceType.Client, "", "");
            return Unauthorized(auth.FailureAdvice);
        }

        var results = await serviceFactory.Create().Get(new Pagination(page, pageSize), name);
        // With a name filter, the audit records that name as the resource id; without one, both
        // identifiers are All.
        audit.RecordSuccess(AuditActions.ActionGetClient, AuditableResourceType.Client,
            name ?? AuditResourceIdentifier.All, AuditResourceIdentifier.All,
            name is null
                ? new FormattedString(AuditDescriptions.SuccessGetClients, audit.GetResourceActor().DisplayName)
                : new FormattedString(AuditDescriptions.SuccessGetClientByName, audit.GetResourceActor().DisplayName, name));

        // Only Results are mapped to DTOs; the paging fields are copied as the service returned
        // them.
        return Ok(new PagedResult<ClientDto>
        {
            CurrentPage = results.CurrentPage,
            IsSorted = results.IsSorted,
            PageCount = results.PageCount,
            PageSize = results.PageSize,
            TotalCount = results.TotalCount,
            Results = results.Results.Select(x => x.ToDto()).ToList()
        });
    }

    public async Task<IActionResult> Update(string id, ClientDto client)
    {
        if (string.IsNullOrWhiteSpace(id) || client is null)
        {
            audit.RecordFailure(AuditActions.ActionUpdateClient, AuditableResourceType.Client, id, "");
            return BadRequest("id and client cannot be null");
        }

        var service = serviceFactory.Create();
        var found = await service.GetByIdOrClientId(id);
        var auth = await authorizationHandler.CanUpdate(found ?? new DuendeClient());
        if (!auth.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(AuditActions.ActionUpdateClient, AuditableResourceType.Client, id, found?.ClientName);
            return Unauthorized(auth.FailureAdvice);
        }

        if (found is null)
        {
            audit.RecordFailure(AuditActions.ActionUpdateClient, AuditableResourceType.Client, id, "");
            return NotFound();
        }

        if (!ModelState.IsValid)
        {
            audit.RecordFailure(AuditActions.ActionUpdateClient, AuditableResourceType.Client, found.Id, found.ClientName);
            return BadRequest(ErrorDto.FromModelState(ModelState));
        }

        // The client keeps its identity and its stored (hashed) secrets; secrets change through
        // the secret actions only.
        var toUpdate = client.ToDuendeClient();
        // Id and ClientId are taken from the stored client whatever the body says, so this request
        // can only change the client it found.
        toUpdate.Id = found.Id;
        toUpdate.ClientId = found.ClientId;
        toUpdate.ClientSecrets = found.ClientSecrets;
        var result = await serviceFactory.Create(found.ClientType).Update(toUpdate);
        if (!result.Succeeded)
        {
            audit.RecordFailure(AuditActions.ActionUpdateClient, AuditableResourceType.Client, found.Id, found.ClientName);
            return BadRequest(ErrorDto.FromIdentityResult(result));
        }

        // The audit lists the differences between the client as stored and as sent, and records
        // the new name.
        audit.RecordSuccess(AuditActions.ActionUpdateClient, AuditableResourceType.Client, found.Id, toUpdate.ClientName,
            new FormattedString(AuditDescriptions.SuccessUpdateClient, audit.GetResourceActor().DisplayName, toUpdate.ClientName,
                descriptionService.BuildUpdateDifferencesDescription(found.ToDto(), toUpdate.ToDto())));
        return NoContent();
    }

    public async Task<IActionResult> AddSecret(string id, CreateSecretDto secret)
    {
        // The secret is checked before the id. A blank id then fails inside FindForSecretChange,
        // which audits it.
        if (secret is null || string.IsNullOrWhiteSpace(secret.Value))
        {
            audit.RecordFailure(AuditActions.ActionAddClientSecret, AuditableResourceType.Client, id, "");
            return BadRequest("A secret value is required");
        }

        var (found, denied) = await FindForSecretChange(id, AuditActions.ActionAddClientSecret);
        if (denied != null)
        {
            return denied;
        }

        // A blank type defaults to SharedSecret. The hash gets the type with spaces removed, so
        // "Shared Secret" and "SharedSecret" are hashed with the same argument.
        var type = string.IsNullOrWhiteSpace(secret.Type) ? "SharedSecret" : secret.Type;
        var added = new Secret
        {
            Type = type,
            // The repository stores client secrets as given, so the new one is hashed here.
            Value = DomainMappers.HashSecret(secret.Value, type.Replace(" ", "")),
            Description = secret.Description,
            Expiration = secret.Expiration,
            Created = secret.Created ?? timeProvider.GetUtcNow().UtcDateTime
        };
        // A client with no secrets yet starts a new list. The client gets a new list rather than
        // having the existing collection changed in place.
        found.ClientSecrets = (found.ClientSecrets ?? new List<Secret>()).Append(added).ToList();

        return await SaveSecretChange(found, AuditActions.ActionAddClientSecret, AuditDescriptions.SuccessAddClientSecret, Ok());
    }

    public async Task<IActionResult> UpdateSecret(string id, int secretId, SecretDto secret)
    {
        if (secret is null)
        {
            audit.RecordFailure(AuditActions.ActionUpdateClientSecret, AuditableResourceType.Client, id, "");
            return BadRequest("Secret cannot be null");
        }

        var (found, denied) = await FindForSecretChange(id, AuditActions.ActionUpdateClientSecret);
        if (denied != null)
        {
            return denied;
        }

        // Secret ids are searched only among this client's secrets, so an id that belongs to
        // another client gives 404.
        var existing = found.ClientSecrets?.FirstOrDefault(x => x.Id == secretId);
        if (existing is null)
        {
            audit.RecordFailure(AuditActions.ActionUpdateClientSecret, AuditableResourceType.Client, found.Id, found.ClientName);
            return NotFound();
        }

        // The stored value is a hash: only the description and expiry change.
        existing.Description = secret.Description;
        existing.Expiration = secret.Expiration;

        return await SaveSecretChange(found, AuditActions.ActionUpdateClientSecret, AuditDescriptions.SuccessUpdateClientSecret, NoContent());
    }

    public async Task<IActionResult> DeleteSecret(string id, int secretId)
    {
        var (found, denied) = await FindForSecretChange(id, AuditActions.ActionDeleteClientSecret);
        if (denied != null)
        {
            return denied;
        }

        // A secret id not on this client is audited as a failure but still answers 204, the same
        // as deleting a missing client.
        if (found.ClientSecrets?.Any(x => x.Id == secretId) != true)
        {
            audit.RecordFailure(AuditActions.ActionDeleteClientSecret, AuditableResourceType.Client, found.Id, found.ClientName);
            return NoContent();
        }

        found.ClientSecrets = found.ClientSecrets.Where(x => x.Id != secretId).ToList();
        return await SaveSecretChange(found, AuditActions.ActionDeleteClientSecret, AuditDescriptions.SuccessDeleteClientSecret, NoContent());
    }

    /// <summary>
    /// Finds the client whose secrets change and checks the update permission on it; the second
    /// value is the response to return instead when the change may not go ahead.
    /// </summary>
    private async Task<(Client found, IActionResult denied)> FindForSecretChange(string id, string action)
    {
        // Every secret action takes this order: blank id gives 400, no permission gives 401,
        // unknown client gives 404. found is null whenever denied is set, and each failure is
        // audited here.
        if (string.IsNullOrWhiteSpace(id))
        {
            audit.RecordFailure(action, AuditableResourceType.Client);
            return (null, BadRequest("id cannot be null"));
        }

        var found = await serviceFactory.Create().GetByIdOrClientId(id);
        // Changing secrets requires update permission on the client itself.
        var auth = await authorizationHandler.CanUpdate(found ?? new DuendeClient());
        if (!auth.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(action, AuditableResourceType.Client, id, found?.ClientName);
            return (null, Unauthorized(auth.FailureAdvice));
        }

        if (found is null)
        {
            audit.RecordFailure(action, AuditableResourceType.Client, id, "");
            return (null, NotFound());
        }

        return (found, null);
    }

    /// <summary>
    /// Saves through the service for the client's own type and writes one success or failure audit.
    /// The caller passes in the success response, so each action keeps its own status code.
    /// </summary>
    private async Task<IActionResult> SaveSecretChange(Client client, string action, string successMessage, IActionResult success)
    {
        var result = await serviceFactory.Create(client.ClientType).Update(client);
        if (!result.Succeeded)
        {
            audit.RecordFailure(action, AuditableResourceType.Client, client.Id, client.ClientName);
            return BadRequest(ErrorDto.FromIdentityResult(result));
        }

        audit.RecordSuccess(action, AuditableResourceType.Client, client.Id, client.ClientName,
            new FormattedString(successMessage, audit.GetResourceActor().DisplayName, client.ClientName));
        return success;
    }
}
