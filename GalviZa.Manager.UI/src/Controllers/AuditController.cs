/*
 * Serves read access to the audit log over HTTP, as JSON or CSV, for all events or for one user's
 * or client's events. Each endpoint first asks IAuthorizationHandler.CanView, then passes the raw
 * arguments on. PerformAuditQuery(AuditQueryArguments) or PerformResourceAudit parses From and To
 * and builds an AuditQuery through ApplyPaging, ApplyFiltering and ApplySort, in that order. The
 * shared PerformAuditQuery(AuditQuery) runs the query and maps its rows into the DTO classes
 * declared here. Denials, bad input and successful queries are all written back through
 * IRecordAuditEventsService, so reading the audit log is itself audited.
 */
using System;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using GalviZa.Manager.BusinessLogic.Services.AuditQueries;
using Microsoft.AspNetCore.Mvc;
using CYDETRA.Audit;

namespace GalviZa.Manager.Controllers
{
    /// <summary>
    /// Response shape for the actor of an audited event; MapAndEnumerateResults fills Name from the
    /// source subject's DisplayName.
    /// </summary>
    public class AuditedSubject
    {
        public string Type { get; set; }
        public string Identifier { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Response shape for the target of an audited event, copied field for field from the query
    /// result's resource.
    /// </summary>
    public class AuditedResource
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string Identifier { get; set; }
    }

    /// <summary>
    /// One row of AuditQueryResults.Results, built per source row in MapAndEnumerateResults;
    /// Succeeded carries the recorded outcome of the event, not of this query.
    /// </summary>
    public class AuditQueryRow
    {
        public DateTime When { get; set; }
        public string Source { get; set; }
        public AuditedSubject Subject { get; set; }
        public AuditedResource Resource { get; set; }
        public string Action { get; set; }
        public string Description { get; set; }
        public bool Succeeded { get; set; }
    }

    /// <summary>
    /// Wraps an identifier as an authorization resource of type "audit", so CanView can decide per
    /// audit subject; the endpoints pass queryArguments.Subject, which may be null when no subject
    /// filter is given.
    /// </summary>
    public class AuditAsAuthResource : IAuthorizationResource
    {
        public AuditAsAuthResource(string identifier)
        {
            ResourceIdentifier = identifier;
        }

        public string ResourceType => "audit";
        public string ResourceIdentifier { get; set; }
    }

    /// <summary>
    /// Every endpoint checks permission first, then validates the date range, and records the
    /// outcome: unauthorized, failed or successful.
    /// </summary>
    // Another generation: its routes are served by GalviZa.Manager.UI.Controllers.AuditController (DuendeAuditController) through AuditInternalController.
    [NonController]
    public class AuditController : ControllerBase
    {
        /// <summary>
        /// Runs the built AuditQuery against the audit store; its result rows are mapped in
        /// MapAndEnumerateResults.
        /// </summary>
        private readonly IQueryAuditedEventsService queryAuditedEventsService;
        /// <summary>
        /// Records the outcome of each request made to this controller.
        /// </summary>
        private readonly IRecordAuditEventsService audit;
        private readonly IAuthorizationHandler authorizationHandler;

        /// <summary>
        /// Null dependencies fail at construction, so no endpoint has to check them later.
        /// </summary>
        public AuditController(
            IQueryAuditedEventsService queryAuditedEventsService,
            IRecordAuditEventsService audit,
            IAuthorizationHandler authorizationHandler)
        {
            this.queryAuditedEventsService =
                queryAuditedEventsService ?? throw new ArgumentNullException(nameof(queryAuditedEventsService));
            this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
            this.authorizationHandler =
                authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
        }

        [HttpGet("/auditedEvents")]
        [ProducesResponseType(typeof(AuditQueryResults), 200)]
        [ProducesResponseType(400)]
        [Produces("application/json")]
        public async Task<IActionResult> QueryAuditedEvents(AuditQueryArguments queryArguments)
        {
            // Permission is checked against the subject filter the caller asked for, before From
            // or To are validated.
            var authResult = await authorizationHandler.CanView(new AuditAsAuthResource(queryArguments.Subject));
            if (!authResult.IsAuthorized)
            {
                // A denial is recorded with empty identifiers because this endpoint is not tied to
                // one user or client.
                audit.RecordUnauthorizedFailure("ActionGetAuditEvents",
                    AuditableResourceType.AuditEvent,
                    string.Empty,
                    string.Empty);
                // The handler's FailureAdvice is passed back as the 401 body.
                return Unauthorized(authResult.FailureAdvice);
            }

            return await PerformAuditQuery(queryArguments);
        }

        [HttpPost("/auditedEvents")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(400)]
        [Produces("text/csv")]
        public async Task<IActionResult> QueryAuditedEventsAsCsv(AuditQueryArguments queryArguments)
        {
            var authResult = await authorizationHandler.CanView(new AuditAsAuthResource(queryArguments.Subject));
            if (!authResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionGetAuditEvents",
                    AuditableResourceType.AuditEvent,
                    string.Empty,
                    string.Empty);
                return Unauthorized(authResult.FailureAdvice);
            }

            var response = await PerformAuditQuery(queryArguments);

            // Runs after the query so that BadRequest results, which are also ObjectResults, get
            // the CSV content type as well.
            SetCsvContentType(response);

            return response;
        }

        [HttpGet("/users/{userId}/auditedEvents")]
        [ProducesResponseType(typeof(AuditQueryResults), 200)]
        [ProducesResponseType(400)]
        [Produces("application/json")]
        public async Task<IActionResult> QueryAuditedEventsForUser(string userId, AuditQueryArguments queryArguments)
        {
            // Two gates apply here: permission to view users in general, then (below) permission
            // on the audit subject filter; either denial stops the request.
            var authResult = await authorizationHandler.CanView(new User());
            if (!authResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionGetAuditEvents",
                    AuditableResourceType.AuditEvent,
                    userId,
                    string.Empty);
                return Unauthorized(authResult.FailureAdvice);
            }

            var auditSubjectResult = await authorizationHandler.CanView(new AuditAsAuthResource(queryArguments.Subject));
            if (!auditSubjectResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionGetAuditEvents",
                    AuditableResourceType.AuditEvent,
                    userId,
                    string.Empty);
                return Unauthorized(auditSubjectResult.FailureAdvice);
            }
            
            // The userId from the route becomes the resource or subject of the query, depending on
            // BySubject.
            return await PerformResourceAudit(userId, AuditableResourceType.User, queryArguments);
        }

        [HttpPost("/users/{userId}/auditedEvents")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(400)]
        [Produces("text/csv")]
        public async Task<IActionResult> QueryAuditedEventsForUserAsCsv(string userId,
            AuditQueryArguments queryArguments)
        {
            var authResult = await authorizationHandler.CanView(new User());
            if (!authResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionGetAuditEvents", AuditableResourceType.User, userId, string.Empty);
                return Unauthorized(authResult.FailureAdvice);
            }

            var auditSubjectResult = await authorizationHandler.CanView(new AuditAsAuthResource(queryArguments.Subject));
            if (!auditSubjectResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionGetAuditEvents",
                    AuditableResourceType.AuditEvent,
                    userId,
                    string.Empty);
                return Unauthorized(auditSubjectResult.FailureAdvice);
            }

            var response = await PerformResourceAudit(userId, AuditableResourceType.User, queryArguments);

            SetCsvContentType(response);

            return response;
        }

        [HttpGet("/clients/{clientId}/auditedEvents")]
        [ProducesResponseType(typeof(AuditQueryResults), 200)]
        [ProducesResponseType(400)]
        [Produces("application/json")]
        public async Task<IActionResult> QueryAuditedEventsForClient(string clientId, AuditQueryArguments queryArguments)
        {
            // Same two-gate pattern as the user endpoints, with permission on clients checked
            // first.
            var authResult = await authorizationHandler.CanView(new DuendeClient());
            if (!authResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionGetAuditEvents",
                    AuditableResourceType.AuditEvent,
                    clientId,
                    string.Empty);
                return Unauthorized(authResult.FailureAdvice);
            }

            var auditSubjectResult = await authorizationHandler.CanView(new AuditAsAuthResource(queryArguments.Subject));
            if (!auditSubjectResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionGetAuditEvents",
                    AuditableResourceType.AuditEvent,
                    clientId,
                    string.Empty);
                return Unauthorized(auditSubjectResult.FailureAdvice);
            }

            // Clients go through the same path as users; passing the Client type makes
            // PerformResourceAudit use "Machine" as the subject type when BySubject is set.
            return await PerformResourceAudit(clientId, AuditableResourceType.Client, queryArguments);
        }

        [HttpPost("/clients/{clientId}/auditedEvents")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(400)]
        [Produces("text/csv")]
        public async Task<IActionResult> QueryAuditedEventsForClientAsCsv(string clientId,
            AuditQueryArguments queryArguments)
        {
            var authResult = await authorizationHandler.CanView(new DuendeClient());
            if (!authResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionGetAuditEvents",
                    AuditableResourceType.AuditEvent,
                    clientId,
                    string.Empty);
                return Unauthorized(authResult.FailureAdvice);
            }

            var auditSubjectResult = await authorizationHandler.CanView(new AuditAsAuthResource(queryArguments.Subject));
            if (!auditSubjectResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionGetAuditEvents",
                    AuditableResourceType.AuditEvent,
                    clientId,
                    string.Empty);
                return Unauthorized(auditSubjectResult.FailureAdvice);
            }

            var response = await PerformResourceAudit(clientId, AuditableResourceType.Client, queryArguments);

            SetCsvContentType(response);

            return response;
        }

        private void SetCsvContentType(IActionResult response)
        {
            // Replacing ContentTypes limits content negotiation to text/csv, so the results object
            // is written by a formatter for that type rather than as JSON.
            var result = response as ObjectResult;
            result.ContentTypes.Clear();
            result.ContentTypes.Add("text/csv");
        }

        private async Task<IActionResult> PerformResourceAudit(string resource, string resourceType,
            AuditQueryArguments queryArguments)
        {
            // From and To are both required; each missing or unparsable value is recorded as a
            // failure and answered with its own 400 message, From being checked before To.
            if (queryArguments.From == null)
            {
                audit.RecordFailure("ActionGetAuditEvents",
                    AuditableResourceType.AuditEvent,
                    AuditResourceIdentifier.All,
                    AuditResourceIdentifier.All);
                return BadRequest("From missing");
            }

            if (queryArguments.To == null)
            {
                audit.RecordFailure("ActionGetAuditEvents",
                    AuditableResourceType.AuditEvent,
                    AuditResourceIdentifier.All,
                    AuditResourceIdentifier.All);
                return BadRequest("To missing");
            }

            // See TryParseQueryDateTime for how strings without an offset are read.
            if (!TryParseQueryDateTime(queryArguments.From, out var from))
            {
                audit.RecordFailure("ActionGetAuditEvents",
                    AuditableResourceType.AuditEvent,
                    AuditResourceIdentifier.All,
                    AuditResourceIdentifier.All);
                return BadRequest("From contains invalidate date time, should be in iso format");
            }

            if (!TryParseQueryDateTime(queryArguments.To, out var to))
            {
                audit.RecordFailure("ActionGetAuditEvents",
                    AuditableResourceType.AuditEvent,
                    AuditResourceIdentifier.All,
                    AuditResourceIdentifier.All);
                return BadRequest("To contains invalidate date time, should be in iso format");
            }

            // The parsed range is fixed on construction; paging, filters and sort are applied
            // afterwards as properties.
            var query = new AuditQuery(from, to);

            // ApplyFiltering copies Subject, Resource and ResourceType from the arguments, so the
            // route-based values set below must come after it to take effect.
            ApplyPaging(queryArguments, query);
            ApplyFiltering(queryArguments, query);
            ApplySort(queryArguments, query);

            // BySubject selects whether the route id is matched as the actor of events or as their
            // target.
            if (queryArguments.BySubject)
            {
                // A subject filter that names someone other than the route id is refused with 401;
                // for example, userId "a" with Subject "b" is denied, while Subject null or "a"
                // passes.
                if (queryArguments.Subject != null && queryArguments.Subject != resource)
                {
                    audit.RecordUnauthorizedFailure("ActionGetAuditEvents",
                        AuditableResourceType.AuditEvent,
                        resource,
                        string.Empty);
                    return Unauthorized();
                }

                // Overwrites the subject copied by ApplyFiltering; a user id keeps the User type,
                // any other resource type, such as a client, is searched as "Machine".
                query.Subject = resource;
                query.SubjectType = resourceType == AuditableResourceType.User
                    ? AuditableResourceType.User
                    : "Machine";
            }
            else
            {
                // Overwrites any Resource and ResourceType filter from the arguments with the
                // route id and the endpoint's type.
                query.Resource = resource;
                query.ResourceType = resourceType;
            }

            return await PerformAuditQuery(query);
        }

        /// <summary>
        /// Validation and query building for the unscoped endpoints: the same steps as
        /// PerformResourceAudit, without the route-based subject or resource override.
        /// </summary>
        private async Task<IActionResult> PerformAuditQuery(AuditQueryArguments queryArguments)
        {
            if (queryArguments.From == null)
            {
                audit.RecordFailure("ActionGetAuditEvents",
                    AuditableResourceType.AuditEvent,
                    AuditResourceIdentifier.All,
                    AuditResourceIdentifier.All);
                return BadRequest("From missing");
            }

            if (queryArguments.To == null)
            {
                audit.RecordFailure("ActionGetAuditEvents",
                    AuditableResourceType.AuditEvent,
                    AuditResourceIdentifier.All,
                    AuditResourceIdentifier.All);
                return BadRequest("To missing");
            }

            if (!TryParseQueryDateTime(queryArguments.From, out var from))
            {
                audit.RecordFailure("ActionGetAuditEvents",
                    AuditableResourceType.AuditEvent,
                    AuditResourceIdentifier.All,
                    AuditResourceIdentifier.All);
                return BadRequest("From contains invalidate date time, should be in iso format");
            }

            if (!TryParseQueryDateTime(queryArguments.To, out var to))
            {
                audit.RecordFailure("ActionGetAuditEvents",
                    AuditableResourceType.AuditEvent,
                    AuditResourceIdentifier.All,
                    AuditResourceIdentifier.All);
                return BadRequest("To contains invalidate date time, should be in iso format");
            }

            var query = new AuditQuery(from, to);

            ApplyPaging(queryArguments, query);
            ApplyFiltering(queryArguments, query);
            ApplySort(queryArguments, query);

            return await PerformAuditQuery(query);
        }

        /// <summary>
        /// Single execution point for every endpoint: runs the query, maps it, and records either
        /// the validation failure or the success.
        /// </summary>
        private async Task<IActionResult> PerformAuditQuery(AuditQuery query)
        {
            AuditQueryResults results;
            try
            {
                // Mapping happens inside the try because ToList enumerates the rows immediately;
                // only AuditQueryValidationException is turned into a 400, other exceptions
                // propagate.
                results = MapAndEnumerateResults(await queryAuditedEventsService.ExecuteQuery(query));
            }
            catch (AuditQueryValidationException e)
            {
                audit.RecordFailure("ActionGetAuditEvents",
                    AuditableResourceType.AuditEvent,
                    AuditResourceIdentifier.All,
                    AuditResourceIdentifier.All);
                return BadRequest(e.Message);
            }

            // The success record carries the caller's display name, the query's own success string
            // and its ToString form, so the audit entry shows what was searched for.
            var formattedQuery = query.GetSuccessString();
            audit.RecordSuccess(
                "ActionGetAuditEvents",
                AuditableResourceType.AuditEvent,
                AuditResourceIdentifier.All,
                AuditResourceIdentifier.All,
                new FormattedString("SuccessGetAuditEvents", audit.GetResourceActor().DisplayName, formattedQuery,
                    query.ToString()));

            return Ok(results);
        }

        private void ApplyFiltering(AuditQueryArguments queryArguments, AuditQuery query)
        {
            // Every filter is copied as given, null included; a null argument leaves that filter
            // unset on the query.
            query.Action = queryArguments.AuditAction;
            query.Resource = queryArguments.Resource;
            query.ResourceType = queryArguments.ResourceType;
            query.Subject = queryArguments.Subject;
            query.Success = queryArguments.Success;
            query.Source = queryArguments.Source;
        }

        /// <summary>
        /// Paging applies only when Page is given; PageSize without Page is ignored.
        /// </summary>
        private static void ApplyPaging(AuditQueryArguments queryArguments, AuditQuery query)
        {
            if (queryArguments.Page.HasValue)
            {
                query.PageNumber = queryArguments.Page;
                // With Page 2 and no PageSize, PageNumber becomes 2 and PageSize keeps the
                // AuditQuery default.
                query.PageSize = queryArguments.PageSize ?? query.PageSize;
            }
        }

        /// <summary>
        /// Only "when" (ascending) and "-when" (descending) are recognised; any other value leaves
        /// the default order of AuditQuery untouched.
        /// </summary>
        private static void ApplySort(AuditQueryArguments queryArguments, AuditQuery query)
        {
            if (queryArguments.Sort != null)
            {
                switch (queryArguments.Sort)
                {
                    case "when":
                        query.OrderDescending = false;
                        break;
                    case "-when":
                        query.OrderDescending = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Uses the invariant culture so parsing does not depend on the server locale; with
        /// AssumeUniversal, a value without an offset such as 10:00 is read as 10:00 UTC, and the
        /// result comes back converted to server local time.
        /// </summary>
        private static bool TryParseQueryDateTime(string dateAsString, out DateTime from)
        {
            return DateTime.TryParse(dateAsString, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal,
                out @from);
        }

        /// <summary>
        /// Copies the page counters and every row into controller DTOs, so the external audit types
        /// never reach the response.
        /// </summary>
        private AuditQueryResults MapAndEnumerateResults(CYDETRA.Audit.IAuditQueryResult results)
        {
            var response = new AuditQueryResults
            {
                CurrentPage = results.Page,
                PageCount = results.TotalNumberOfPages,
                TotalCount = results.TotalNumberOfRows,
                Results = results.Rows.Select(r => new AuditQueryRow
                {
                    Source = r.Source,
                    Subject = new AuditedSubject
                    {
                        Identifier = r.Subject.Identifier,
                        Name = r.Subject.DisplayName,
                        Type = r.Subject.Type
                    },
                    Description = r.Description,
                    Succeeded = r.Succeeded,
                    Action = r.Action,
                    Resource = new AuditedResource
                    {
                        Name = r.Resource.Name,
                        Type = r.Resource.Type,
                        Identifier = r.Resource.Identifier
                    },
                    When = r.When
                }).ToList()
            };
            return response;
        }
    }
}
