/*
 * Manages clients shared with the identity server by translating simple requests into calls on a
 * client service. Each operation asks the factory for a fresh service. Create validates the type
 * name and builds a wizard client whose secrets are all typed SharedSecret, while UpdateScopes and
 * GetScopes first load the client by id. Outcomes come back as an IdentityResult or a scope list;
 * only argument and type errors are thrown.
 */
using GalviZa.Manager.BusinessLogic.Exceptions.SharedClientService;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Models.Clients;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Services.SharedClientService;

/// <summary>
/// Shared client service that can create normal clients shared by DuendeIdentityServer.
/// </summary>
public class DuendeSharedClientService : ISharedClientService
{
    private readonly IClientServiceFactory clientServiceFactory;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="clientServiceFactory">The client service factory.</param>
    public DuendeSharedClientService(IClientServiceFactory clientServiceFactory)
    {
        this.clientServiceFactory = clientServiceFactory ?? throw new ArgumentNullException(nameof(clientServiceFactory));
    }

    public Task<IdentityResult> Create(SharedClientModel clientModel)
    {
        ArgumentNullException.ThrowIfNull(clientModel, nameof(clientModel));

        // Enum.TryParse is case-sensitive here and also accepts numeric strings. Any value it
        // rejects raises SharedClientInvalidTypeException before a service is created.
        var type = Enum.TryParse(clientModel.ClientType, out GenericClientType parsedType);
        if (!type)
        {
            throw new SharedClientInvalidTypeException(clientModel.ClientType);
        }

        var service = clientServiceFactory.Create();
        // Secrets must be non-null because Select runs on it, and each raw value becomes a Secret
        // typed SharedSecret.
        return service.WizardCreate(new NewGenericWizardClient
        {
            ClientId = clientModel.ClientId,
            ClientName = clientModel.ClientName,
            ClientType = parsedType,
            AllowedScopes = clientModel.AllowedScopes,
            Secrets = clientModel.Secrets.Select(x => new Secret
            {
                Type = "SharedSecret",
                Value = x
            }).ToList(),
        });
    }

    public Task<IdentityResult> Delete(string clientId)
    {
        ArgumentException.ThrowIfNullOrEmpty(clientId, nameof(clientId));

        var service = clientServiceFactory.Create();
        return service.Delete(clientId);
    }

    public async Task<IdentityResult> UpdateScopes(string clientId, string[] scopes)
    {
        ArgumentException.ThrowIfNullOrEmpty(clientId, nameof(clientId));
        ArgumentNullException.ThrowIfNull(scopes, nameof(scopes));

        var service = clientServiceFactory.Create();
        var client = await service.GetByClientId(clientId);
        // An unknown client yields a failed result with no errors instead of an exception.
        if (client == null) return IdentityResult.Failed();

        // The given array replaces the scope list entirely, so an empty array removes every scope.
        client.AllowedScopes = scopes;

        return await service.Update(client);
    }

    public async Task<List<string>> GetScopes(string clientId)
    {
        ArgumentException.ThrowIfNullOrEmpty(clientId, nameof(clientId));

        var service = clientServiceFactory.Create();
        var client = await service.GetByClientId(clientId);
        // An unknown client and a client with no scopes both give an empty list, so the caller
        // cannot tell them apart.
        var scopes = client?.AllowedScopes?.ToList() ?? new List<string>();

        return scopes;
    }
}
