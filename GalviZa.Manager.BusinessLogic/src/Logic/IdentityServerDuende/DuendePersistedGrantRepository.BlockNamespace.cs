/*
 * Reads and removes data in the operational store: persisted grants chosen by subject and client,
 * and server-side sessions with filtering, sorting and paging. All work goes through the injected
 * IPersistedGrantDbContext. Deletions only mark entities as removed in its change tracker and
 * reach the database when the owning unit of work commits. Reads map database entities to the
 * business-layer grant and session types, either with ToDuendeService or with an inline
 * projection.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Duende.IdentityServer.EntityFramework.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende
{
    public class DuendePersistedGrantRepository : IPersistedGrantRepository
    {
        private readonly IPersistedGrantDbContext context;
        private readonly TimeProvider timeProvider;

        public DuendePersistedGrantRepository(IPersistedGrantDbContext context, TimeProvider timeProvider)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
            this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
        }

        public Task<IdentityResult> DeleteBySubject(string subject)
        {
            // RemoveRange enumerates the query, loading the subject's grants and marking each one
            // for deletion; a subject with no grants removes nothing, and Success is returned
            // either way.
            var persistedGrants = context.PersistedGrants.Where(x => x.SubjectId == subject);
            context.PersistedGrants.RemoveRange(persistedGrants);

            return Task.FromResult(IdentityResult.Success);
        }

        public Task<IdentityResult> DeleteBySubjectAndClient(string subject, string clientId)
        {
            // Staged the same way as DeleteBySubject, narrowed to the grants the subject holds for
            // one client.
            var persistedGrants =
                context.PersistedGrants.Where(x => x.SubjectId == subject && x.ClientId == clientId);
            context.PersistedGrants.RemoveRange(persistedGrants);

            return Task.FromResult(IdentityResult.Success);
        }

        public Task<List<Entities.Services.PersistedGrant>> GetConsentForSubject(string subject)
        {
            // Returns grants of the three listed types that have no expiration or expire after the
            // current UTC time; other grant types and expired grants are left out.
            return context.PersistedGrants
                .Where(x => x.SubjectId == subject
                            && (x.Type == "user_consent"
                                || x.Type == "reference_token"
                                || x.Type == "refresh_token")
                            && (x.Expiration == null || DateTime.UtcNow < x.Expiration))
                .Select(x => x.ToDuendeService())
                .ToListAsync();
        }

        public async Task<FindServerSideSessionsResult> GetServerSideSessions(
            Pagination pagination, ServerSideSessionFilters filters)
        {
            var sessions = context.ServerSideSessions.AsQueryable();

            if (filters.FilterExpired)
            {
                // Keeps sessions expiring now or later; a session with a null Expires fails the
                // comparison and is dropped while this filter is on.
                sessions = sessions.Where(x => x.Expires >= timeProvider.GetUtcNow().UtcDateTime);
            }

            if (!String.IsNullOrWhiteSpace(filters.Query))
            {
                // Both sides are upper-cased, so the match is a case-insensitive prefix match: a
                // query of "ad" matches a subject "Admin".
                var normalizedQuery = filters.Query.ToUpper();
                sessions = sessions
                    .Where(
                        session =>
                            session.SubjectId.ToUpper().StartsWith(normalizedQuery)
                            || session.DisplayName.ToUpper().StartsWith(normalizedQuery)
                    );
            }

            // Applied every time: a session must be created at or after filters.Created and must
            // either expire at or before filters.Expires or have no expiry.
            sessions = sessions.Where(session =>
                session.Created >= filters.Created && (session.Expires <= filters.Expires || session.Expires == null));

            // Counted after filtering but before sorting and paging, so the total covers every
            // match, not just the returned page.
            var totalSessionsCount = await sessions.CountAsync();

            // Null expiries sort as DateTime.MaxValue, so sessions without expiry come last under
            // "expires" and first under "-expires"; any other or null sort key behaves like
            // "-expires".
            sessions = filters.Sort switch
            {
                "user" => sessions.OrderBy(session => session.DisplayName),
                "-user" => sessions.OrderByDescending(session => session.DisplayName),
                "expires" => sessions.OrderBy(session => session.Expires ?? DateTime.MaxValue),
                "-expires" => sessions.OrderByDescending(session => session.Expires ?? DateTime.MaxValue),
                _ => sessions.OrderByDescending(session => session.Expires ?? DateTime.MaxValue)
            };

            // Paging runs after ordering, so each page is cut from the sorted sequence.
            sessions = pagination.ApplyPagination(sessions);

            // The page is loaded first, then copied field by field into ServerSideSession objects
            // in memory.
            return new FindServerSideSessionsResult(
                (await sessions.ToListAsync())
                    .Select((session) => new ServerSideSession
                    {
                        SessionId = session.SessionId,
                        SubjectId = session.SubjectId,
                        DisplayName = session.DisplayName,
                        Created = session.Created,
                        Renewed = session.Renewed,
                        Expires = session.Expires,
                        Scheme = session.Scheme
                    }),
                totalSessionsCount);
        }

        public async Task<ServerSideSession?> GetServerSideSession(string session)
        {
            // A null, empty or whitespace id throws ArgumentNullException.
            if (String.IsNullOrWhiteSpace(session))
            {
                throw new ArgumentNullException(nameof(session));
            }

            // Returns null when no session matches; SingleOrDefaultAsync throws if more than one
            // row has this id.
            var serverSideSession = await context.ServerSideSessions.SingleOrDefaultAsync(s => s.SessionId == session);

            return serverSideSession?.ToDuendeService();
        }

        public async Task DeleteServerSideSession(string session)
        {
            if (String.IsNullOrWhiteSpace(session))
            {
                throw new ArgumentNullException(nameof(session));
            }

            var serverSideSession = await context.ServerSideSessions.SingleOrDefaultAsync(s => s.SessionId == session);

            // A missing session is ignored, and a found one is only marked for removal until the
            // unit of work commits.
            if (serverSideSession != null)
            {
                context.ServerSideSessions.Remove(serverSideSession);
            }
        }
    }
}
