using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

/// <summary>
/// Grants through the token server's persisted grant store (the unit of work's persisted grant
/// repository); every removal is committed once.
/// </summary>
public class DuendeGrantService : IGrantService
{
    private readonly IUnitOfWorkFactory factory;
    private readonly IPersistedGrantMappers mapper;

    public DuendeGrantService(IUnitOfWorkFactory factory, IPersistedGrantMappers mapper)
    {
        this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
        this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
    }

    public async Task<IdentityResult> RevokeAll(string subject)
    {
        ArgumentException.ThrowIfNullOrEmpty(subject);

        using var uow = factory.Create();
        var result = await uow.PersistedGrantRepository.DeleteBySubject(subject);
        return result.Succeeded ? await uow.Commit() : result;
    }

    public async Task<IdentityResult> RevokeClient(string subject, string clientId)
    {
        ArgumentException.ThrowIfNullOrEmpty(subject);
        ArgumentException.ThrowIfNullOrEmpty(clientId);

        using var uow = factory.Create();
        var result = await uow.PersistedGrantRepository.DeleteBySubjectAndClient(subject, clientId);
        return result.Succeeded ? await uow.Commit() : result;
    }

    /// <summary>
    /// The grants are grouped by client: the scopes are those the stored consents name, the dates
    /// the earliest creation and the latest expiry (none if any grant never expires), and the
    /// client's name, links and description come from the client store.
    /// </summary>
    public async Task<IList<Consent>> GetConsentForSubject(string subject)
    {
        ArgumentException.ThrowIfNullOrEmpty(subject);

        using var uow = factory.Create();
        var grants = await uow.PersistedGrantRepository.GetConsentForSubject(subject) ?? new List<PersistedGrant>();
        var byClient = grants.Where(x => x.ClientId != null).GroupBy(x => x.ClientId).ToList();
        var clients = (await uow.ClientRepository.GetClientsByIds(byClient.Select(x => x.Key).ToList()))
            .ToDictionary(x => x.ClientId);

        return byClient.Select(group =>
        {
            clients.TryGetValue(group.Key, out var client);
            return new Consent
            {
                ClientId = group.Key,
                ClientName = client?.ClientName,
                ClientUrl = client?.ClientUri,
                ClientLogoUrl = client?.LogoUri,
                ClientDescription = client?.Description,
                Created = group.Min(x => x.CreationTime),
                Expires = group.Any(x => x.Expiration == null) ? null : group.Max(x => x.Expiration),
                Scopes = group.Where(x => !string.IsNullOrEmpty(x.Data))
                              .SelectMany(x => mapper.Deserialize(x.Data)?.Scopes ?? new List<string>())
                              .Distinct()
                              .ToList()
            };
        }).ToList<Consent>();
    }
}
