/*
 * Lists and deletes server-side user sessions for the admin UI, and every response is preceded by
 * an audit record. Get parses the created and expires bounds and queries one page of sessions with
 * the filters. It requires view permission on every session in that page before returning DTOs.
 * Delete loads the session by id, requires delete permission on it, deletes it and audits the
 * result. In Delete, any exception becomes a 400 response.
 */
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using GalviZa.Manager.Models;
using Microsoft.AspNetCore.Mvc;
using CYDETRA.Audit;

namespace GalviZa.Manager.UI.Duende.Controllers.Internal
{
    /// <summary>
    /// Admin handlers that query and delete server-side user sessions, with authorization and an
    /// audit record on every path.
    /// </summary>
    // Reached through its interface only, not routed (GalviZa.Manager.Controllers.ServerSideSessionController serves the routes).
    [NonController]
    public class ServerSideSessionInternalController : ControllerBase, IServerSideSessionInternalController
    {
        private readonly IAuthorizationHandler authorizationHandler;
        private readonly IServerSideSessionService serverSideSessionService;
        private readonly IRecordAuditEventsService audit;
        private readonly ILogger<ServerSideSessionInternalController> logger;

        /// <summary>
        /// Every dependency is required, and a null one makes construction throw
        /// ArgumentNullException.
        /// </summary>
        public ServerSideSessionInternalController(IAuthorizationHandler authorizationHandler, IServerSideSessionService serverSideSessionService, IRecordAuditEventsService audit, ILogger<ServerSideSessionInternalController> logger)
        {
            this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
            this.serverSideSessionService = serverSideSessionService ?? throw new ArgumentNullException(nameof(serverSideSessionService));
            this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }
        public async Task<IActionResult> Get(string query, string created, string expires, string? sort, int? page = null, int? pageSize = null, bool filterExpired = false)
        {

            // A missing sort is passed to the filters as an empty string.
            var sortString = sort ?? "";
            // Both bounds are required. A null, empty or unparseable value fails TryParse, which
            // is audited as a failure and returns 400 before any query runs.
            if (!TryParseDateTime(created, out var from))
            {
                audit.RecordFailure(AuditActions.ActionGetUserSessions, AuditableResourceType.ServerSideSession);
                return BadRequest("From contains invalidate date time, should be in iso format");
            }

            if (!TryParseDateTime(expires, out var to))
            {
                audit.RecordFailure(AuditActions.ActionGetUserSessions, AuditableResourceType.ServerSideSession);
                return BadRequest("To contains invalidate date time, should be in iso format");
            }
            // Missing paging values default to page 1 with 25 items per page.
            var pagedSessions =
                await serverSideSessionService.GetServerSideSessions(new Pagination(page ?? 1, pageSize ?? 25),
                    new ServerSideSessionFilters(from, to, query, sortString, filterExpired));
            
            // When the query returns no page, or an empty one, a new ServerSideSession is checked,
            // so authorization still runs.
            var firstItem = pagedSessions?.Results.FirstOrDefault() ?? new ServerSideSession();
            
            var authorizationResult = await authorizationHandler.CanView(firstItem);
            // Each remaining session is checked in turn, and the loop stops at the first denial.
            // For three sessions where the second is denied, the loop breaks before the third and
            // the denied result is kept. If none is denied, the result of the last check is kept.
            foreach (var session in (pagedSessions?.Results ?? Enumerable.Empty<ServerSideSession>()).Skip(1))
            {
                if (!authorizationResult.IsAuthorized)
                {
                    break;
                }

                authorizationResult = await authorizationHandler.CanView(session);
            }

            if (!authorizationResult.IsAuthorized)
            {
                // The actor's display name is recorded as the resource name for this denial.
                audit.RecordUnauthorizedFailure(AuditActions.ActionGetUserSessions,
                    AuditableResourceType.ServerSideSession, AuditResourceIdentifier.All,
                    audit.GetResourceActor().DisplayName);
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            // A null page is handled only after authorization, because the fallback session above
            // already covered the permission check.
            if (pagedSessions is null)
            {
                audit.RecordFailure(AuditActions.ActionGetUserSessions, AuditableResourceType.ServerSideSession);
                return BadRequest("Failed to query server side sessions");
            }

            // The success message depends on whether a query string was supplied; the query text
            // is included when there is one.
            if (query == null)
            {
                audit.RecordSuccess(AuditActions.ActionGetUserSessions, AuditableResourceType.ServerSideSession,
                    AuditResourceIdentifier.All, AuditResourceIdentifier.All,
                    new FormattedString("SuccessGetUser", audit.GetResourceActor().DisplayName));
            }
            else
            {
                audit.RecordSuccess(AuditActions.ActionGetUserSessions, AuditableResourceType.ServerSideSession,
                    AuditResourceIdentifier.All, AuditResourceIdentifier.All,
                    new FormattedString("SuccessGetUserByCriteria", audit.GetResourceActor().DisplayName, query));
            }
            
            // Paging metadata is copied from the service result. Each session is mapped with the
            // ToDto method group, and that mapping is deferred until the results are enumerated.
            var asDto = new PagedResult<ServerSideSessionDto>()
            {
                PageCount = pagedSessions.PageCount,
                TotalCount = pagedSessions.TotalCount,
                CurrentPage = pagedSessions.CurrentPage,

                PageSize = pagedSessions.PageSize,
                Results = pagedSessions.Results.Select(ServerSideSession.ToDto),
                
                IsSorted = pagedSessions.IsSorted
            };
            
            return Ok(asDto);
        }

        /// <summary>
        /// DELETE a specified user session
        /// </summary>
        /// <param name="id">The Id of the session to delete.</param>
        /// <returns>204 No Content on success, 404 Not Found, 401 Unauthorized or 400 Bad Request.</returns>
        public async Task<IActionResult> Delete(string id)
        {
            try
            {
                // Empty and whitespace-only ids are rejected before any lookup.
                if (string.IsNullOrWhiteSpace(id))
                {
                    audit.RecordFailure(GalviZa.Manager.BusinessLogic.Constants.AuditActions.ActionDeleteUserSession, AuditableResourceType.ServerSideSession);
                    return BadRequest("Server Side Session Id cannot be null");
                }

                var session = await serverSideSessionService.GetServerSideSession(id);

                // Unlike the read paths, existence is checked before permission, so an unknown id
                // gives 404 whatever the caller's rights. The failure is logged under event id
                // 4000.
                if (session == null)
                {
                    logger.LogError(4000, "Cannot get");
                    audit.RecordFailure(GalviZa.Manager.BusinessLogic.Constants.AuditActions.ActionDeleteUserSession, AuditableResourceType.ServerSideSession);
                    return NotFound("Cannot find");
                }

                // Delete permission is checked against the loaded session itself.
                var authorizationResult = await authorizationHandler.CanDelete(session);

                if (!authorizationResult.IsAuthorized)
                {
                    audit.RecordUnauthorizedFailure(GalviZa.Manager.BusinessLogic.Constants.AuditActions.ActionDeleteUserSession,
                        AuditableResourceType.ServerSideSession, session.SessionId, session.DisplayName);
                    return Unauthorized(authorizationResult.FailureAdvice);
                }

                // The delete uses the SessionId from the loaded record, not the raw id argument.
                await serverSideSessionService.DeleteServerSideSession(session.SessionId);

                audit.RecordSuccess(GalviZa.Manager.BusinessLogic.Constants.AuditActions.ActionDeleteUserSession, AuditableResourceType.ServerSideSession,
                    session.SessionId, session.DisplayName, 
                    new FormattedString("SuccessDeleteUserServerSideSession", audit.GetResourceActor().DisplayName, session.DisplayName));

                return NoContent();
            }
            catch (Exception ex)
            {
                // Any exception thrown in the try block is audited as a failure and returned as
                // 400 with the exception message.
                audit.RecordFailure(GalviZa.Manager.BusinessLogic.Constants.AuditActions.ActionDeleteUserSession, AuditableResourceType.ServerSideSession);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Parses with DateTime.TryParse using the current culture. On failure, date is set to
        /// DateTime.MinValue.
        /// </summary>
        private static bool TryParseDateTime(string dateAsString, out DateTime date)
        {
            return DateTime.TryParse(dateAsString, out date);
        }
    }
}
