/*
 * Reads and removes server-side sessions. It offers a paged, filtered listing returned as a
 * PagedResult, a single lookup by session id, and deletion by id.
 */
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services
{
    public interface IServerSideSessionService
    {
        Task<PagedResult<ServerSideSession>> GetServerSideSessions(Pagination pagination, ServerSideSessionFilters filters);
        
        Task<ServerSideSession> GetServerSideSession(string sessionId);

        Task DeleteServerSideSession(string sessionId);
    }
}
