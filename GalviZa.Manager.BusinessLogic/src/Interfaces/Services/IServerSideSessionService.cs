/*
 * Declares asynchronous operations on server-side sessions: a paged listing narrowed by filters,
 * plus fetching and deleting a single session by its id.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Shared.Models;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services;

public interface IServerSideSessionService
{
    Task<PagedResult<ServerSideSession>> GetServerSideSessions(Pagination pagination, ServerSideSessionFilters filters);
    Task<ServerSideSession> GetServerSideSession(string sessionId);
    Task DeleteServerSideSession(string sessionId);
}
