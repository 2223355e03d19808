/*
 * Pages server-side sessions through filters, and fetches or deletes a single session by its id.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services;

public interface IServerSideSessionService
{
    Task<PagedResult<ServerSideSession>> GetServerSideSessions(Pagination pagination, ServerSideSessionFilters filters);
    Task<ServerSideSession> GetServerSideSession(string sessionId);
    Task DeleteServerSideSession(string sessionId);
}
