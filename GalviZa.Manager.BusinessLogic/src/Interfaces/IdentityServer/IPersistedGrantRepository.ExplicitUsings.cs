/*
 * Access to persisted grants and server-side sessions. Grants are removed by subject, optionally
 * narrowed to one client, and consents are listed per subject. Sessions are paged with filters, or
 * fetched and deleted by session key.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.AspNetCore.Identity;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;

public interface IPersistedGrantRepository
{
    Task<IdentityResult> DeleteBySubject(string subject);
    Task<IdentityResult> DeleteBySubjectAndClient(string subject, string clientId);
    Task<List<PersistedGrant>> GetConsentForSubject(string subject);
    Task<FindServerSideSessionsResult> GetServerSideSessions(Pagination pagination, ServerSideSessionFilters filters);
    Task<ServerSideSession> GetServerSideSession(string session);

    /// <summary>
    /// Returns a plain Task, unlike the grant deletes, which return IdentityResult.
    /// </summary>
    Task DeleteServerSideSession(string session);
}
