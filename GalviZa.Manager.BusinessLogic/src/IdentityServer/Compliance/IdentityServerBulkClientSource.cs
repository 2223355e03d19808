/*
 * Loads all clients through a unit of work from the factory and maps each one to a bulk client
 * entry. Each entry holds the client's ids, name, type grouping, NonEditable flag, a DuendeClient
 * form of the client and an optional rule set selection read from its properties.
 */
using GalviZa.Manager.BusinessLogic.Compliance.Extensions;
using GalviZa.Manager.BusinessLogic.Compliance.Models;
using GalviZa.Manager.BusinessLogic.Compliance.Services;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;

namespace GalviZa.Manager.BusinessLogic.IdentityServer.Compliance;

/// <summary>
/// Identity Server implementation of <see cref="IBulkClientSource{DuendeClient}" />.
/// </summary>
public class IdentityServerBulkClientSource : IBulkClientSource<DuendeClient>
{
    private readonly IUnitOfWorkFactory _factory;

    public IdentityServerBulkClientSource(IUnitOfWorkFactory factory)
    {
        _factory = factory;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<BulkClientEntry<DuendeClient>>> GetAllClientsAsync()
    {
        // The unit of work is disposed when the method returns. AddRange enumerates the projection
        // immediately, so every entry is built while the unit of work is still open.
        using var uow = _factory.Create();

        var clients = await uow.ClientRepository.GetAll();

        var entries = new List<BulkClientEntry<DuendeClient>>();
        entries.AddRange(clients.Select(ToBulkClientEntry));

        return entries.AsReadOnly();
    }

    private static BulkClientEntry<DuendeClient> ToBulkClientEntry(Entities.Services.Client client)
    {
        // Reuses the entity when it already is a DuendeClient; otherwise it converts the entity
        // through its DTO.
        var clientEntity = client as DuendeClient ?? client.ToDto().ToDuendeClient();

        return new BulkClientEntry<DuendeClient>(
            client.ClientId,
            client.ClientName,
            client.ClientType.ToClientTypeGrouping(),
            false,
            client.NonEditable,
            clientEntity,
            client.Id,
            GetClientRuleSetSelection(client));
    }

    /// <summary>
    /// Reads the rule set id and version from the client's properties. A null property dictionary
    /// or a missing key leaves the matching value null, and RuleSetRef.CreateIfComplete decides
    /// from the pair whether a reference is returned.
    /// </summary>
    private static RuleSetRef? GetClientRuleSetSelection(Entities.Services.Client client)
    {
        string? id = null;
        string? version = null;
        client.Properties?.TryGetValue("urn:com:renvirex:application:property:compliance:ruleSetId", out id);
        client.Properties?.TryGetValue("urn:com:renvirex:application:property:compliance:ruleSetVersion", out version);
        return RuleSetRef.CreateIfComplete(id, version);
    }
}
