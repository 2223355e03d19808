using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

/// <summary>
/// Storage contract for persisted grants and server-side sessions.
/// </summary>
public interface IPersistedGrantRepository
{
    /// <summary>
    /// Removes every grant for the subject across all clients.
    /// </summary>
    Task<IdentityResult> DeleteBySubject(string subject);

    /// <summary>
    /// Narrower than DeleteBySubject: only grants issued to the given client.
    /// </summary>
    Task<IdentityResult> DeleteBySubjectAndClient(string subject, string clientId);

    /// <summary>
    /// Nullable result, so callers must handle null as well as an empty list.
    /// </summary>
    Task<List<PersistedGrant>?> GetConsentForSubject(string subject);


    /// <summary>
    ///     Gets server-side sessions.
    /// </summary>
    /// <param name="pagination">Defines how many items in total should be returned.</param>
    /// <param name="filters">Filters the returned server-side sessions.</param>
    Task<FindServerSideSessionsResult> GetServerSideSessions(Pagination pagination, ServerSideSessionFilters filters);

    /// <summary>
    ///     Gets server-side session using session identifier.
    /// </summary>
    /// <param name="session">Session id of session to retrieve.</param>
    /// <returns>Server-side session, or null if session is not found.</returns>
    Task<ServerSideSession?> GetServerSideSession(string session);
        
    /// <summary>
    ///     Deletes server-side session using session identifier.
    /// </summary>
    /// <param name="session">Session id of session to delete.</param>
    /// <returns>No value is returned by the method, as it is successful, or if there isn't any match</returns>
    Task DeleteServerSideSession(string session);
}
