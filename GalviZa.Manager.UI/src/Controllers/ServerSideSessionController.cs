/*
 * Serves a paged, filtered list of server-side sessions and deletes single sessions by id. Each
 * action runs in the same order: it validates the input, looks the sessions up through the session
 * service, checks permission against what was fetched, and then writes an audit record for
 * whatever outcome it reaches. Any exception inside an action is audited as a failure and returned
 * as 400 with the exception's message. The four injected dependencies are required and kept
 * read-only for the controller's lifetime.
 */
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using GalviZa.Manager.Models;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CYDETRA.Audit;

namespace GalviZa.Manager.Controllers
{
    [Route("[controller]")]
    public class ServerSideSessionController : ControllerBase
    {
        private readonly IAuthorizationHandler authorizationHandler;
        private readonly IServerSideSessionService serverSideSessionService;
        private readonly IRecordAuditEventsService audit;
        private readonly ILogger<ServerSideSessionController> logger;

        public ServerSideSessionController(
            IAuthorizationHandler authorizationHandler,
            IServerSideSessionService serverSideSessionService,
            IRecordAuditEventsService audit,
            ILogger<ServerSideSessionController> logger)
        {
            // Each dependency is required, so a missing one fails construction with
            // ArgumentNullException rather than surfacing later inside an action.
            ArgumentNullException.ThrowIfNull(authorizationHandler, nameof(authorizationHandler));
            ArgumentNullException.ThrowIfNull(serverSideSessionService, nameof(serverSideSessionService));
            ArgumentNullException.ThrowIfNull(audit, nameof(audit));
            ArgumentNullException.ThrowIfNull(logger, nameof(logger));
            this.authorizationHandler = authorizationHandler;
            this.serverSideSessionService = serverSideSessionService;
            this.audit = audit;
            this.logger = logger;
        }

        [HttpGet]
        [Produces("application/json")]
        [ProducesResponseType(typeof(List<ServerSideSessionDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<IActionResult> Get(
            [FromQuery] string query,
            [FromQuery] string created,
            [FromQuery] string expires,
            [FromQuery] string sort,
            [FromQuery] int? page = null,
            [FromQuery] int? pageSize = null,
            [FromQuery] bool filterExpired = false)
        {
            try
            {
                // Both created and expires must parse. DateTime.TryParse returns false for null or
                // empty text, so leaving either out of the query string yields 400 rather than an
                // open-ended range.
                if (!TryParseDateTime(created, out DateTime from))
                {
                    this.audit.RecordFailure("ActionGetUserSessions", AuditableResourceType.ServerSideSession);
                    return BadRequest("From contains invalidate date time, should be in iso format");
                }

                if (!TryParseDateTime(expires, out DateTime to))
                {
                    this.audit.RecordFailure("ActionGetUserSessions", AuditableResourceType.ServerSideSession);
                    return BadRequest("To contains invalidate date time, should be in iso format");
                }

                // Missing paging values default to page 0 with 25 items per page. The parsed dates
                // become the from/to bounds of the filter, alongside the free-text query, the sort
                // key and the expired flag.
                var sessions = await this.serverSideSessionService.GetServerSideSessions(
                    new Pagination(page ?? 0, pageSize ?? 25),
                    new ServerSideSessionFilters(from, to, query, sort, filterExpired));

                // The sessions are fetched before authorization, and permission is checked against
                // the first result, or an empty session when there are none, and then against
                // every other session in the page.
                var authorization = await authorizationHandler.CanView(sessions?.Results.FirstOrDefault() ?? new ServerSideSession());
                // The loop stops at the first denial, so the verdict left afterwards is either the
                // first refusal or the result for the last session. For sessions A, B and C, A is
                // checked before the loop, then B, and C only if B passed.
                foreach (var result in (sessions?.Results ?? Enumerable.Empty<ServerSideSession>()).Skip(1))
                {
                    if (!authorization.IsAuthorized)
                    {
                        break;
                    }

                    authorization = await authorizationHandler.CanView(result);
                }

                if (!authorization.IsAuthorized)
                {
                    // A denial is audited against all sessions with the current actor's display
                    // name, and the handler's failure advice is returned with the 401.
                    this.audit.RecordUnauthorizedFailure("ActionGetUserSessions", AuditableResourceType.ServerSideSession, AuditResourceIdentifier.All, this.audit.GetResourceActor().DisplayName);
                    return Unauthorized(authorization.FailureAdvice);
                }

                // The audit message differs only by whether search text was given, and the text
                // itself goes into the criteria message.
                if (query == null)
                {
                    this.audit.RecordSuccess("ActionGetUserSessions", AuditableResourceType.ServerSideSession, AuditResourceIdentifier.All, AuditResourceIdentifier.All, new FormattedString("SuccessGetUser", this.audit.GetResourceActor().DisplayName));
                }
                else
                {
                    this.audit.RecordSuccess("ActionGetUserSessions", AuditableResourceType.ServerSideSession, AuditResourceIdentifier.All, AuditResourceIdentifier.All, new FormattedString("SuccessGetUserByCriteria", this.audit.GetResourceActor().DisplayName, query));
                }

                // Paging metadata is copied as returned, and each session is converted by
                // ServerSideSession.ToDto. Select is deferred, so that conversion runs when the
                // result is enumerated during serialization.
                var pagedModels = new PagedResult<ServerSideSessionDto>
                {
                    PageCount = sessions.PageCount,
                    TotalCount = sessions.TotalCount,
                    CurrentPage = sessions.CurrentPage,
                    PageSize = sessions.PageSize,
                    Results = sessions.Results.Select(ServerSideSession.ToDto),
                    IsSorted = sessions.IsSorted,
                };

                return new OkObjectResult(pagedModels);
            }
            catch (Exception e)
            {
                // Any failure in the try block, including one thrown by the service or the
                // authorization handler, is audited and reported as 400 with the exception message
                // rather than as 500.
                this.audit.RecordFailure("ActionGetUserSessions", AuditableResourceType.ServerSideSession);
                return BadRequest(e.Message);
            }
        }

        [HttpDelete("{id}")]
        [Produces("application/json")]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<IActionResult> Delete([FromRoute] string id)
        {
            try
            {
                // Empty or whitespace-only ids are refused before any lookup is made.
                if (string.IsNullOrWhiteSpace(id))
                {
                    this.audit.RecordFailure("ActionDeleteUserSession", AuditableResourceType.ServerSideSession);
                    return BadRequest("Server Side Session Id cannot be null");
                }

                var session = await this.serverSideSessionService.GetServerSideSession(id);
                if (session is null)
                {
                    // A missing session is logged with event id 4000 and answered with 404 before
                    // any permission check.
                    this.logger.LogError(new EventId(4000), "Cannot get");
                    this.audit.RecordFailure("ActionDeleteUserSession", AuditableResourceType.ServerSideSession);
                    return NotFound("Cannot find");
                }

                // Permission is decided on the stored session record rather than on the route
                // value alone.
                var authorization = await authorizationHandler.CanDelete(session);
                if (!authorization.IsAuthorized)
                {
                    this.audit.RecordUnauthorizedFailure("ActionDeleteUserSession", AuditableResourceType.ServerSideSession, session.SessionId, session.DisplayName);
                    return Unauthorized(authorization.FailureAdvice);
                }

                // Deletion uses the SessionId from the stored record, and the audit entry names
                // both the acting user and the session's display name.
                await this.serverSideSessionService.DeleteServerSideSession(session.SessionId);
                this.audit.RecordSuccess("ActionDeleteUserSession", AuditableResourceType.ServerSideSession, session.SessionId, session.DisplayName, new FormattedString("SuccessDeleteUserServerSideSession", this.audit.GetResourceActor().DisplayName, session.DisplayName));

                return NoContent();
            }
            catch (Exception e)
            {
                this.audit.RecordFailure("ActionDeleteUserSession", AuditableResourceType.ServerSideSession);
                return BadRequest(e.Message);
            }
        }

        /// <summary>
        /// Parses using the current culture's rules through DateTime.TryParse. On failure, date is
        /// left at DateTime's default value and the caller returns 400.
        /// </summary>
        private static bool TryParseDateTime(string dateAsString, out DateTime date)
        {
            return DateTime.TryParse(dateAsString, out date);
        }
    }
}
