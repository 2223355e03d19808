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
    /// <summary>
    /// Duende implementation of IPersistedGrantRepository
    /// </summary>
    public class DuendePersistedGrantRepository : IPersistedGrantRepository
    {
        /// <summary>
        /// This repository only stages changes on the shared context. Deletions are written to the
        /// database when the owning unit of work commits.
        /// </summary>
        private readonly IPersistedGrantDbContext context;
        private readonly TimeProvider timeProvider;

        /// <summary>
        /// Initialises a new instance of the <see cref="DuendePersistedGrantRepository"/> class.
        /// </summary>
        /// <param name="context">Persisted grant db context.</param>
        /// <param name="timeProvider">Time provider date/time service.</param>
        public DuendePersistedGrantRepository(IPersistedGrantDbContext context, TimeProvider timeProvider)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
            this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
        }

        /// <inheritdoc/>
        public Task<IdentityResult> DeleteBySubject(string subject)
        {
            // The matching grants are loaded and marked deleted but not saved here. When no grant
            // matches, nothing changes and the result is still Success.
            var persistedGrants = context.PersistedGrants.Where(x => x.SubjectId == subject);
            context.PersistedGrants.RemoveRange(persistedGrants);
            return Task.FromResult(IdentityResult.Success);
        }

        /// <inheritdoc/>
        public Task<IdentityResult> DeleteBySubjectAndClient(string subject, string clientId)
        {
            var persistedGrants = context.PersistedGrants
                .Where(x => x.SubjectId == subject && x.ClientId == clientId);
            context.PersistedGrants.RemoveRange(persistedGrants);
            return Task.FromResult(IdentityResult.Success);
        }

        /// <inheritdoc/>
        public Task<List<Entities.Services.PersistedGrant>> GetConsentForSubject(string subject)
        {
            // Only these three grant types count as consents. A grant with no expiration is
            // treated as never expiring.
            var persistedGrants = context.PersistedGrants
                .Where(x => x.SubjectId == subject
                    && (x.Type == "user_consent" || x.Type == "reference_token" || x.Type == "refresh_token")
                    && (x.Expiration == null || DateTime.UtcNow < x.Expiration))
                .Select(x => x.ToDuendeService());

            return persistedGrants.ToListAsync();
        }

        /// <inheritdoc/>
        public async Task<FindServerSideSessionsResult> GetServerSideSessions(Pagination pagination, ServerSideSessionFilters filters)
        {
            var sessions = context.ServerSideSessions.AsQueryable();

            // FilterExpired is nullable, and only true applies this filter. With the filter on,
            // sessions whose Expires is null fail the comparison and are left out.
            if (filters.FilterExpired == true)
            {
                sessions = sessions.Where(x => x.Expires >= this.timeProvider.GetUtcNow().UtcDateTime);
            }

            if (!string.IsNullOrWhiteSpace(filters.Query))
            {
                // Both sides are upper-cased so the prefix match ignores case. For example, the
                // query "al" matches the subject "Alice".
                var normalizedQuery = filters.Query.ToUpper();
                sessions = sessions.Where(session => session.SubjectId.ToUpper().StartsWith(normalizedQuery) || session.DisplayName.ToUpper().StartsWith(normalizedQuery));
            }

            // This date range always applies. Sessions with no expiry pass the upper bound.
            sessions = sessions.Where(session => session.Created >= filters.Created && (session.Expires <= filters.Expires || session.Expires == null));

            // The total is counted before sorting and paging, so it covers every match and not
            // just the returned page.
            var totalSessionsCount = await sessions.CountAsync();

            // A null Expires sorts as DateTime.MaxValue, so sessions without expiry come last when
            // ascending and first when descending. Any unknown or empty sort key falls back to
            // "-expires".
            sessions = filters.Sort switch
            {
                "user" => sessions.OrderBy(session => session.DisplayName),
                "-user" => sessions.OrderByDescending(session => session.DisplayName),
                "expires" => sessions.OrderBy(session => session.Expires ?? DateTime.MaxValue),
                "-expires" => sessions.OrderByDescending(session => session.Expires ?? DateTime.MaxValue),
                _ => sessions.OrderByDescending(session => session.Expires ?? DateTime.MaxValue),
            };

            // Paging comes after ordering, so each page is cut from one fixed order.
            sessions = pagination.ApplyPagination(sessions);

            var sessionList = await sessions.ToListAsync();
            var returnedSessions = sessionList.Select(session => new Entities.Services.ServerSideSession
            {
                SessionId = session.SessionId,
                SubjectId = session.SubjectId,
                DisplayName = session.DisplayName,
                Created = session.Created,
                Renewed = session.Renewed,
                Expires = session.Expires,
                Scheme = session.Scheme
            });

            return new FindServerSideSessionsResult(returnedSessions, totalSessionsCount);
        }

        /// <inheritdoc/>
        public async Task<Entities.Services.ServerSideSession?> GetServerSideSession(string session)
        {
            // A null, empty or whitespace id all throw ArgumentNullException before any query
            // runs.
            if (string.IsNullOrWhiteSpace(session))
            {
                throw new ArgumentNullException(nameof(session));
            }

            // This throws if more than one session shares the id, and returns null when none does.
            var result = await context.ServerSideSessions.SingleOrDefaultAsync(s => s.SessionId == session);
            return result?.ToDuendeService();
        }

        /// <inheritdoc/>
        public async Task DeleteServerSideSession(string session)
        {
            if (string.IsNullOrWhiteSpace(session))
            {
                throw new ArgumentNullException(nameof(session));
            }

            var result = await context.ServerSideSessions.SingleOrDefaultAsync(s => s.SessionId == session);
            // A missing session is a no-op. The removal is saved only when the unit of work
            // commits.
            if (result != null)
            {
                context.ServerSideSessions.Remove(result);
            }
        }
    }
}
