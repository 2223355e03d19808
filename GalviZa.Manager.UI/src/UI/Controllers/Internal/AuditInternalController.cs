/*
 * Turns audit-search requests into audit queries, runs them and returns a page of mapped rows, as
 * JSON or as text/csv. Each public entry point first asks the authorization handler whether the
 * caller may view audit data for the requested subject; the per-user and per-client entry points
 * first check whether the caller may view users or clients at all. Requests that pass go through
 * date validation and are built into an AuditQuery from paging, filter and sort arguments. A
 * single private method then runs the query, maps the result and records the outcome through the
 * shared audit recorder.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Models;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Services.AuditQueries;
using GalviZa.Manager.Models.Audit;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.Controllers.Internal;

/// <summary>
/// Serves audit searches over all events, or over one user's or client's events, as JSON or CSV.
/// Every refusal, bad request and successful search is itself written to the audit trail before the
/// response is returned.
/// </summary>
// Reached through its interface only, not routed (the UI controller serves the routes).
[NonController]
public class AuditInternalController : ControllerBase, IAuditInternalController
{
    /// <summary>
    /// Runs the built AuditQuery and yields the raw paged result that MapAndEnumerateResults
    /// converts.
    /// </summary>
    protected readonly IQueryAuditedEventsService queryAuditedEventsService;
    /// <summary>
    /// Shared recorder for every outcome of a request, including refusals and bad input; it also
    /// supplies the actor whose display name goes into the success record.
    /// </summary>
    protected readonly IRecordAuditEventsService audit;
    /// <summary>
    /// Decides each CanView check; its FailureAdvice becomes the body of the 401 response.
    /// </summary>
    protected readonly IAuthorizationHandler authorizationHandler;

    public AuditInternalController(
        IQueryAuditedEventsService queryAuditedEventsService,
        IRecordAuditEventsService audit,
        IAuthorizationHandler authorizationHandler)
    {
        // Each dependency is checked at construction, so a missing registration fails here with
        // ArgumentNullException rather than on the first request.
        this.queryAuditedEventsService = queryAuditedEventsService ?? throw new ArgumentNullException(nameof(queryAuditedEventsService));
        this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
        this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
    }

    public async Task<IActionResult> QueryAuditedEvents(AuditQueryArguments queryArguments)
    {
        // Authorization runs before any argument validation, so a caller without rights gets 401
        // even when From or To is missing or malformed.
        var authorizationResult = await authorizationHandler.CanView(new AuditAsAuthResource(queryArguments.Subject));
        if (!authorizationResult.IsAuthorized)
        {
            // Nothing is known about the target here, so the refusal is recorded with empty
            // resource identifiers.
            audit.RecordUnauthorizedFailure(
                "ActionGetAuditEvents",
                AuditableResourceType.AuditEvent,
                string.Empty,
                string.Empty);

            return Unauthorized(authorizationResult.FailureAdvice);
        }
        
        // Goes through the argument overload, which checks the dates before any query is built.
        return await PerformAuditQuery(queryArguments);
    }

    public async Task<IActionResult> QueryAuditedEventsAsCsv(AuditQueryArguments queryArguments)
    {
        var authorizationResult = await authorizationHandler.CanView(new AuditAsAuthResource(queryArguments.Subject));
        if (!authorizationResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(
                "ActionGetAuditEvents",
                AuditableResourceType.AuditEvent,
                string.Empty,
                string.Empty);

            return Unauthorized(authorizationResult.FailureAdvice);
        }
        
        // Any result is rewritten, including a 400 for bad dates, so error bodies are also offered
        // as text/csv.
        var actionResult = await PerformAuditQuery(queryArguments);

        // Only the allowed content types change; the payload object is untouched, and MVC then
        // chooses an output formatter for text/csv.
        SetCsvContentType(actionResult);

        return actionResult;
    }

    public async Task<IActionResult> QueryAuditedEventsForUser(string userId, AuditQueryArguments queryArguments)
    {
        // Two gates in order: the caller must be able to view users in general, then audit data
        // for the requested subject. Both refusals carry the userId in the audit record.
        var viewUsersAuthResult = await authorizationHandler.CanView(new User());
        if (!viewUsersAuthResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(
                "ActionGetAuditEvents",
                AuditableResourceType.AuditEvent,
                userId,
                string.Empty);

            return Unauthorized(viewUsersAuthResult.FailureAdvice);
        }
        
        var viewAuditAuthResult = await authorizationHandler.CanView(new AuditAsAuthResource(queryArguments.Subject));
        if (!viewAuditAuthResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(
                "ActionGetAuditEvents",
                AuditableResourceType.AuditEvent,
                userId,
                string.Empty);

            return Unauthorized(viewAuditAuthResult.FailureAdvice);
        }
        
        // The userId becomes either the subject or the resource of the query, depending on
        // BySubject.
        return await PerformResourceAudit(userId, AuditableResourceType.User, queryArguments);
    }

    public async Task<IActionResult> QueryAuditedEventsForUserAsCsv(string userId, AuditQueryArguments queryArguments)
    {
        var viewUsersAuthResult = await authorizationHandler.CanView(new User());
        if (!viewUsersAuthResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(
                "ActionGetAuditEvents",
                AuditableResourceType.User,
                userId,
                string.Empty);

            return Unauthorized(viewUsersAuthResult.FailureAdvice);
        }
        
        var viewAuditAuthResult = await authorizationHandler.CanView(new AuditAsAuthResource(queryArguments.Subject));
        if (!viewAuditAuthResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(
                "ActionGetAuditEvents",
                AuditableResourceType.AuditEvent,
                userId,
                string.Empty);

            return Unauthorized(viewAuditAuthResult.FailureAdvice);
        }
        
        var actionResult = await PerformResourceAudit(userId, AuditableResourceType.User, queryArguments);

        SetCsvContentType(actionResult);

        return actionResult;
    }

    public async Task<IActionResult> QueryAuditedEventsForClient(string clientId, AuditQueryArguments queryArguments)
    {
        // Same two-step gate as the user endpoints, but the first check is on viewing clients.
        var viewClientsAuthResult = await authorizationHandler.CanView(new BaseClient());
        if (!viewClientsAuthResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(
                "ActionGetAuditEvents",
                AuditableResourceType.AuditEvent,
                clientId,
                string.Empty);

            return Unauthorized(viewClientsAuthResult.FailureAdvice);
        }
        
        var viewAuditAuthResult = await authorizationHandler.CanView(new AuditAsAuthResource(queryArguments.Subject));
        if (!viewAuditAuthResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(
                "ActionGetAuditEvents",
                AuditableResourceType.AuditEvent,
                clientId,
                string.Empty);

            return Unauthorized(viewAuditAuthResult.FailureAdvice);
        }
        
        // The Client type makes a subject search use the "Machine" subject type in
        // PerformResourceAudit.
        return await PerformResourceAudit(clientId, AuditableResourceType.Client, queryArguments);
    }

    public async Task<IActionResult> QueryAuditedEventsForClientAsCsv(string clientId, AuditQueryArguments queryArguments)
    {
        var viewClientsAuthResult = await authorizationHandler.CanView(new BaseClient());
        if (!viewClientsAuthResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(
                "ActionGetAuditEvents",
                AuditableResourceType.AuditEvent,
                clientId,
                string.Empty);

            return Unauthorized(viewClientsAuthResult.FailureAdvice);
        }
        
        var viewAuditAuthResult = await authorizationHandler.CanView(new AuditAsAuthResource(queryArguments.Subject));
        if (!viewAuditAuthResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(
                "ActionGetAuditEvents",
                AuditableResourceType.AuditEvent,
                clientId,
                string.Empty);

            return Unauthorized(viewAuditAuthResult.FailureAdvice);
        }
        
        var actionResult = await PerformResourceAudit(clientId, AuditableResourceType.Client, queryArguments);

        SetCsvContentType(actionResult);

        return actionResult;
    }

    /// <summary>
    /// Restricts the negotiated response format to CSV by replacing the content types on the
    /// result.
    /// </summary>
    protected void SetCsvContentType(IActionResult response)
    {
        if (response is ObjectResult objectResult)
        {
            objectResult.ContentTypes.Clear();
            objectResult.ContentTypes.Add("text/csv");
        }
        else
        {
            // Results that are not an ObjectResult have no content type list to set, so this
            // throws instead of quietly returning JSON.
            throw new InvalidCastException("Failed to convert IActionResult to ObjectResult");
        }
    }

    /// <summary>
    /// Builds a query scoped to one user or client. The dates are checked here in the same way as
    /// in the argument overload of PerformAuditQuery, and the finished query then goes straight to
    /// the AuditQuery overload.
    /// </summary>
    protected async Task<IActionResult> PerformResourceAudit(string resource, string resourceType, AuditQueryArguments queryArguments)
    {
        // Missing and unparseable dates each produce a distinct 400 message and a failure record
        // with the All identifiers.
        if (queryArguments.From == null)
        {
            audit.RecordFailure("ActionGetAuditEvents", AuditableResourceType.AuditEvent, AuditResourceIdentifier.All, AuditResourceIdentifier.All);
            return BadRequest("From missing");
        }

        if (queryArguments.To == null)
        {
            audit.RecordFailure("ActionGetAuditEvents", AuditableResourceType.AuditEvent, AuditResourceIdentifier.All, AuditResourceIdentifier.All);
            return BadRequest("To missing");
        }

        if(!TryParseQueryDateTime(queryArguments.From, out var from))
        {
            audit.RecordFailure("ActionGetAuditEvents", AuditableResourceType.AuditEvent, AuditResourceIdentifier.All, AuditResourceIdentifier.All);
            return BadRequest("From contains invalidate date time, should be in iso format");
        }
        if(!TryParseQueryDateTime(queryArguments.To, out var to))
        {
            audit.RecordFailure("ActionGetAuditEvents", AuditableResourceType.AuditEvent, AuditResourceIdentifier.All, AuditResourceIdentifier.All);
            return BadRequest("To contains invalidate date time, should be in iso format");
        }

        var query = new AuditQuery(from, to);
        ApplyPaging(queryArguments, query);
        // Filtering copies Subject, Resource and ResourceType from the arguments first; the branch
        // below then overwrites the pair that scopes the search, so this order must be kept.
        ApplyFiltering(queryArguments, query);
        ApplySort(queryArguments, query);

        // BySubject searches for events the target performed; otherwise it searches for events
        // performed on the target.
        if (queryArguments.BySubject)
        {
            // A caller may not ask for one subject's events through another target's endpoint; an
            // absent Subject is accepted and filled in below.
            if (queryArguments.Subject != null && queryArguments.Subject != resource)
            {
                audit.RecordUnauthorizedFailure("ActionGetAuditEvents", AuditableResourceType.AuditEvent, resource, string.Empty);
                return Unauthorized();
            }

            query.Subject = resource;
            // With clientId "abc" and BySubject set, the query gets Subject "abc" and SubjectType
            // "Machine"; with a userId it gets the User type.
            query.SubjectType = resourceType == AuditableResourceType.User ? AuditableResourceType.User : "Machine";
        }
        else
        {
            // Subject from the arguments stays in place here, so it narrows the events on this
            // resource to those done by that subject.
            query.Resource = resource;
            query.ResourceType = resourceType;
        }
        
        return await PerformAuditQuery(query);
    }

    /// <summary>
    /// Validates the date range for the unscoped search, then builds the query from paging, filter
    /// and sort arguments.
    /// </summary>
    private async Task<IActionResult> PerformAuditQuery(AuditQueryArguments queryArguments)
    {
        if (queryArguments.From == null)
        {
            audit.RecordFailure("ActionGetAuditEvents", AuditableResourceType.AuditEvent, AuditResourceIdentifier.All, AuditResourceIdentifier.All);
            return BadRequest("From missing");
        }
        
        if (queryArguments.To == null)
        {
            audit.RecordFailure("ActionGetAuditEvents", AuditableResourceType.AuditEvent, AuditResourceIdentifier.All, AuditResourceIdentifier.All);
            return BadRequest("To missing");
        }

        if(!TryParseQueryDateTime(queryArguments.From, out var from))
        {
            audit.RecordFailure("ActionGetAuditEvents", AuditableResourceType.AuditEvent, AuditResourceIdentifier.All, AuditResourceIdentifier.All);
            return BadRequest("From contains invalidate date time, should be in iso format");
        }
        if(!TryParseQueryDateTime(queryArguments.To, out var to))
        {
            audit.RecordFailure("ActionGetAuditEvents", AuditableResourceType.AuditEvent, AuditResourceIdentifier.All, AuditResourceIdentifier.All);
            return BadRequest("To contains invalidate date time, should be in iso format");
        }
        
        // The parsed From and To become the required bounds of the query; the optional settings
        // are applied on top of it.
        var query = new AuditQuery(from, to);
        ApplyPaging(queryArguments, query);
        ApplyFiltering(queryArguments, query);
        ApplySort(queryArguments, query);

        return await PerformAuditQuery(query);
    }

    /// <summary>
    /// Runs the query and maps the result, turning validation errors from the query service into a
    /// 400 and recording a success otherwise.
    /// </summary>
    private async Task<IActionResult> PerformAuditQuery(AuditQuery query)
    {
        AuditQueryResults auditQueryResults;
        try
        {
            var queryResults = await queryAuditedEventsService.ExecuteQuery(query);
            // ToList inside MapAndEnumerateResults reads all rows within the try, so an
            // AuditQueryValidationException raised while rows are read also becomes a 400. Other
            // exceptions are not caught here and leave no audit record from this method.
            auditQueryResults = MapAndEnumerateResults(queryResults);
        }
        catch (AuditQueryValidationException ex)
        {
            // The exception message is passed through as the 400 body, and the failure is recorded
            // with the All identifiers like the other bad-request cases.
            audit.RecordFailure("ActionGetAuditEvents", AuditableResourceType.AuditEvent, AuditResourceIdentifier.All, AuditResourceIdentifier.All);
            return BadRequest(ex.Message);
        }

        // The success record combines the actor's display name, the query's own success text and
        // its string form.
        var successString = query.GetSuccessString();
        audit.RecordSuccess(
                "ActionGetAuditEvents",
                AuditableResourceType.AuditEvent,
                AuditResourceIdentifier.All,
                AuditResourceIdentifier.All,
                new CYDETRA.Audit.FormattedString(
                    "SuccessGetAuditEvents",
                    new object[]
                    {
                        audit.GetResourceActor().DisplayName,
                        successString,
                        query.ToString()
                    }));

        // The mapped page is returned as a 200 body, which SetCsvContentType can then restrict to
        // CSV.
        return Ok(auditQueryResults);
    }

    private void ApplyFiltering(AuditQueryArguments queryArguments, AuditQuery query)
    {
        query.Action = queryArguments.AuditAction;
        query.Resource = queryArguments.Resource;
        query.ResourceType = queryArguments.ResourceType;
        query.Subject = queryArguments.Subject;
        query.Success = queryArguments.Success;
        query.Source = queryArguments.Source;
    }

    /// <summary>
    /// Paging applies only when Page is given. With Page 2 and no PageSize, the query asks for page
    /// 2 at the page size AuditQuery already holds; a PageSize without a Page is ignored.
    /// </summary>
    private static void ApplyPaging(AuditQueryArguments queryArguments, AuditQuery query)
    {
        if(queryArguments.Page is not null)
        {
            query.PageNumber = queryArguments.Page;
            // Null PageSize keeps the existing size, so it is never cleared to null.
            query.PageSize = queryArguments.PageSize ?? query.PageSize;
        }
    }

    /// <summary>
    /// Only the event time is sortable: "when" sorts ascending, "-when" sorts descending. A null
    /// Sort or any other string keeps the query's existing order.
    /// </summary>
    private static void ApplySort(AuditQueryArguments queryArguments, AuditQuery query)
    {
        if (queryArguments.Sort is null)
        {
            return;
        }

        query.OrderDescending = queryArguments.Sort switch
        {
            "when" => false,
            "-when" => true,
            _ => query.OrderDescending
        };
    }

    /// <summary>
    /// InvariantCulture accepts ISO-style input whatever the server culture is. AssumeUniversal
    /// treats a value with no offset as UTC; because AdjustToUniversal is not set, the parsed
    /// result is returned as local time.
    /// </summary>
    private static bool TryParseQueryDateTime(string dateAsString, out DateTime from)
        => DateTime.TryParse(
            dateAsString,
            CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal,
            out from);

    /// <summary>
    /// Copies the service result into the response model: page, page count and total count, plus
    /// one row per audited event with its subject and resource flattened into plain objects.
    /// </summary>
    private AuditQueryResults MapAndEnumerateResults(CYDETRA.Audit.IAuditQueryResult results)
    {
        // CurrentPage and the counts come from the service result, not from the requested page, so
        // they reflect what the service actually returned.
        var paged = new AuditQueryResults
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

        return paged;
    }

}
