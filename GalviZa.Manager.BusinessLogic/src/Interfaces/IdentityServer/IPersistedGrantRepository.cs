/*
 * Operations on persisted grants and server-side sessions. Grants are deleted for a subject or for
 * a subject and client pair, and consent grants are read per subject. Sessions are paged with
 * filters, then read or deleted by session key.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

public interface IPersistedGrantRepository
{
    Task<IdentityResult> DeleteBySubject(string subject);
    Task<IdentityResult> DeleteBySubjectAndClient(string subject, string clientId);
    
      Task<List<PersistedGrant>> GetConsentForSubject(string subject);
      
      
      Task<FindServerSideSessionsResult> GetServerSideSessions(Pagination pagination, ServerSideSessionFilters filters);
      
      Task<ServerSideSession> GetServerSideSession(string session);
      
      Task DeleteServerSideSession(string session);

}
