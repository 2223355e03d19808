/*
 * Reads and removes persisted grants and server-side sessions through an IPersistedGrantDbContext
 * and maps the entities to service models. The delete methods only mark entities for removal on
 * the context and never call SaveChanges, so nothing is removed until the context's changes are
 * saved. The session search narrows a query step by step, counts the matches, then sorts and pages
 * before loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Duende.IdentityServer.EntityFramework.Interfaces;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

public class DuendePersistedGrantRepository : IPersistedGrantRepository
{
    private readonly IPersistedGrantDbContext context;
    private readonly TimeProvider timeProvider;

    public DuendePersistedGrantRepository(IPersistedGrantDbContext context, TimeProvider timeProvider)
    {
        this.context = context ?? throw new ArgumentNullException(nameof(context));
        this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
    }

    /// <summary>
    /// Reports success whether or not any grant matched, since nothing runs against the database
    /// here.
    /// </summary>
    public Task<IdentityResult> DeleteBySubject(string subject)
    {
        var grantsToDelete = this.context.PersistedGrants.Where(x => x.SubjectId == subject);
        this.context.PersistedGrants.RemoveRange(grantsToDelete);

        return Task.FromResult(IdentityResult.Success);
    }

    public Task<IdentityResult> DeleteBySubjectAndClient(string subject, string clientId)
    {
        var grantsToDelete = this.context.PersistedGrants
            .Where(x => x.SubjectId == subject && x.ClientId == clientId);
        this.context.PersistedGrants.RemoveRange(grantsToDelete);

        return Task.FromResult(IdentityResult.Success);
    }

    public Task<List<PersistedGrant>> GetConsentForSubject(string subject)
    {
        // Keeps grants of types user_consent, reference_token or refresh_token. A null Expiration
        // counts as never expiring, and the other grants are compared with the current UTC clock.
        return this.context.PersistedGrants
            .Where(x => x.SubjectId == subject && (x.Type == "user_consent" || x.Type == "reference_token" || x.Type == "refresh_token") && (x.Expiration == null || DateTime.UtcNow < x.Expiration))
            .Select(x => x.ToDuendeService())
            .ToListAsync();
    }

    public async Task<FindServerSideSessionsResult> GetServerSideSessions(Pagination pagination, ServerSideSessionFilters filters)
    {
        var sessions = this.context.ServerSideSessions.AsQueryable();

        // A session with a null Expires fails this comparison, so no-expiry sessions are dropped
        // when FilterExpired is set.
        if (filters.FilterExpired)
        {
            sessions = sessions.Where(x => x.Expires >= this.timeProvider.GetUtcNow().UtcDateTime);
        }

        if (!string.IsNullOrWhiteSpace(filters.Query))
        {
            // Both sides are upper-cased, which makes the prefix match case-insensitive; for
            // example, the query "ali" matches the subject "Alice".
            var normalizedQuery = filters.Query.ToUpper();

            sessions = sessions.Where(session =>
                session.SubjectId.ToUpper().StartsWith(normalizedQuery) ||
                session.DisplayName.ToUpper().StartsWith(normalizedQuery));
        }
        
        // This filter applies on every call: a session must be created on or after filters.Created
        // and expire on or before filters.Expires, unless it has no expiry.
        sessions = sessions.Where(session =>
            session.Created >= filters.Created && (session.Expires <= filters.Expires || session.Expires == null));

        // The count is taken before sorting and paging, so the total covers every filtered match,
        // not just the returned page.
        var totalSessionsCount = await sessions.CountAsync();

        // Any other Sort value orders the same way as "-expires". A null Expires sorts as
        // DateTime.MaxValue, so sessions without an expiry come first when descending and last
        // when ascending.
        sessions = filters.Sort switch
        {
            "user" => sessions.OrderBy(session => session.DisplayName),
            "-user" => sessions.OrderByDescending(session => session.DisplayName),
            "expires" => sessions.OrderBy(session => session.Expires ?? DateTime.MaxValue),
            "-expires" => sessions.OrderByDescending(session => session.Expires ?? DateTime.MaxValue),
            _ => sessions.OrderByDescending(session => session.Expires ?? DateTime.MaxValue),
        };
        
        sessions = pagination.ApplyPagination(sessions);

        return new FindServerSideSessionsResult((await sessions.ToListAsync()).Select(session => new ServerSideSession
        {
            SessionId = session.SessionId,
            SubjectId = session.SubjectId,
            DisplayName = session.DisplayName,
            Created = session.Created,
            Renewed = session.Renewed,
            Expires = session.Expires,
            Scheme = session.Scheme
        }), totalSessionsCount);
    }

    public async Task<ServerSideSession?> GetServerSideSession(string session)
    {
        // An empty or whitespace id is also rejected with ArgumentNullException.
        if (string.IsNullOrWhiteSpace(session))
        {
            throw new ArgumentNullException(nameof(session));
        }

        // SingleOrDefaultAsync returns null when no session has this id and throws if more than
        // one does.
        return (await context.ServerSideSessions.SingleOrDefaultAsync(s => s.SessionId == session))
            ?.ToDuendeService();
    }

    public async Task DeleteServerSideSession(string session)
    {
        if (string.IsNullOrWhiteSpace(session))
        {
            throw new ArgumentNullException(nameof(session));
        }

        var sessionToDelete = await context.ServerSideSessions.SingleOrDefaultAsync(s => s.SessionId == session);

        // An unknown session id is ignored without an error.
        if (sessionToDelete != null)
        {
            this.context.ServerSideSessions.Remove(sessionToDelete);
        }
    }
}
