/*
 * Exposes user report endpoints: one lists the reports available and one runs a named report with
 * optional paging. Both actions first ask the authorization handler whether a new, blank User may
 * be viewed, and stop with 401 and the handler's advice when it may not. Denials, report failures
 * and successes are each written to the audit service. Most entries name the current actor's
 * display name.
 */
using GalviZa.Manager.BusinessLogic.Dtos.Reports;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services.Reports;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.Authorization;
using Microsoft.AspNetCore.Mvc;
using CYDETRA.Audit;

namespace GalviZa.Manager.UI.Controllers;

public class ReportsController
{
    private IReportsService reportsService;
    private ILogger<ReportsController> logger;
    private IRecordAuditEventsService audit;
    private IAuthorizationHandler authorizationHandler;

    /// <summary>
    /// Constructor for the Reports Controller
    /// </summary>
    public ReportsController(IReportsService reportsService, ILogger<ReportsController> logger, IRecordAuditEventsService audit, IAuthorizationHandler authorizationHandler)
    {
        this.reportsService = reportsService;
        this.logger = logger;
        this.audit = audit;
        this.authorizationHandler = authorizationHandler;
    }

    /// <summary>
    /// Get a list of available user reports for this install
    /// </summary>
    /// <returns>An <see cref="OkObjectResult"/> containing <see cref="IEnumerable{ReportView}"/>.</returns>
    [HttpGet("/users/reports")]
    [Produces("application/json")]
    public async Task<IActionResult> GetReports()
    {
        // The check is made against a new, empty User, so no specific user record is supplied to
        // the authorization handler.
        var permisions = await authorizationHandler.CanView(new User());

        if (!permisions.IsAuthorized)
        {
            // The unauthorized attempt is audited before the 401 is returned, and the reports
            // service is never consulted.
            audit.RecordUnauthorizedFailure("ActionGetUsersReports", AuditableResourceType.User, AuditResourceIdentifier.All, AuditResourceIdentifier.All);
            return new UnauthorizedObjectResult(permisions.FailureAdvice);
        }

        logger.LogInformation(1002, "Getting Reports");

        var result = reportsService.GetAvailableReports();

        // Success is audited only after the service has returned the available reports.
        audit.RecordSuccess("ActionGetUsersReports", AuditableResourceType.User, AuditResourceIdentifier.All, AuditResourceIdentifier.All, new FormattedString("SuccessGetUsersReports", audit.GetResourceActor().DisplayName));

        // ToList materialises the report sequence into the list held by the DTO.
        return new OkObjectResult(new AvailableReportsDto { Reports = result.ToList() });
    }

    /// <summary>
    /// Runs a specific report
    /// </summary>
    /// <returns>An <see cref="OkObjectResult"/> result object. If an error return <see cref="BadRequestObjectResult"/> containing the errors.</returns>
    [HttpGet("/users/reports/{report}")]
    [Produces("application/json")]
    public async Task<IActionResult> GenerateReport([FromRoute] string report, [FromQuery] int? page = null, [FromQuery] int? pageSize = null)
    {
        var permisions = await authorizationHandler.CanView(new User());

        if (!permisions.IsAuthorized)
        {
            // A denied run writes two audit entries: a general failure naming the actor, then an
            // unauthorized-failure entry whose resource identifier is the requested report name.
            audit.RecordFailure("ActionGenerateUsersReports", AuditableResourceType.User, AuditResourceIdentifier.All, AuditResourceIdentifier.All, new FormattedString("FailureUnauthorized", audit.GetResourceActor().DisplayName));
            audit.RecordUnauthorizedFailure("ActionGenerateUsersReports", AuditableResourceType.User, AuditResourceIdentifier.All, report);
            return new UnauthorizedObjectResult(permisions.FailureAdvice);
        }

        logger.LogInformation(1002, "Generating report {REPORTNAME}", report);

        // Missing paging values fall back to page 0 and a page size of 25; a request with only
        // page=2 runs page 2 with size 25.
        var result = await reportsService.RunReport(report, page ?? 0, pageSize ?? 25);

        // A failed run is audited and its error returned as 400, so no success entry is written.
        if (!result.Succeeded)
        {
            audit.RecordFailure("ActionGenerateUsersReports", AuditableResourceType.User, AuditResourceIdentifier.All, AuditResourceIdentifier.All, new FormattedString("FailureGenerateUsersReports", audit.GetResourceActor().DisplayName));
            return new BadRequestObjectResult(result.Error);
        }

        audit.RecordSuccess("ActionGenerateUsersReports", AuditableResourceType.User, AuditResourceIdentifier.All, AuditResourceIdentifier.All, new FormattedString("SuccessGenerateUsersReports", audit.GetResourceActor().DisplayName));

        // Only the users from the report result are copied into the response.
        return new OkObjectResult(new ReportDto { Users = result.Users });
    }
}
