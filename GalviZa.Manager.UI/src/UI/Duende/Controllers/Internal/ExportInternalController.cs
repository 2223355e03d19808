/*
 * Handles export requests that arrive through IExportInternalController. Each method first builds
 * an ImportExportModel stamped with the current version and asks the authorization handler whether
 * the caller may view it. Only then does it call the export service and wrap the result in a 200
 * response. A denial becomes 401 with the handler's advice, and a service exception is rethrown
 * after a failure is audited. ExportSpecifiedClients also rejects an empty id list before
 * authorization.
 */
using System;
using GalviZa.Manager.BusinessLogic.Logic.Services.Export;
using System.Threading.Tasks;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import;
using GalviZa.Manager.UI.Duende.Services.Auditing;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.Duende.Controllers.Internal
{
    /// <summary>
    /// Serves the internal export endpoints. Each call checks view permission first, then records
    /// exactly one audit event for success, failure or denial.
    /// </summary>
    // Reached through its interface only, not routed (the UI controller serves the routes).
    [NonController]
    public class ExportInternalController : ControllerBase, IExportInternalController
    {
        private readonly IExportService exportService;
        private readonly IRecordExportAuditEventsService audit;
        private readonly IAuthorizationHandler authorizationHandler;
        /// <summary>
        /// The constructor creates this itself rather than taking it as a parameter, so the version
        /// here always comes from AdminUIVersionService.
        /// </summary>
        private readonly IAdminUIVersionService versionService;

        public ExportInternalController(IExportService exportService, IRecordExportAuditEventsService audit, IAuthorizationHandler authorizationHandler)
        {
            this.exportService = exportService ?? throw new ArgumentNullException(nameof(exportService));
            this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
            this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
            versionService = new AdminUIVersionService();
        }

        public async Task<IActionResult> ExportAllClients()
        {
            // The model given to CanView carries only the current version as its export version,
            // so no client data takes part in the authorization decision.
            var authorizationResult = await authorizationHandler.CanView(new ImportExportModel { Metadata = new ImportExportMetadata { ExportVersion = versionService.GetCurrentVersion().ToString() } });
            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionExportAllClients");
                return Unauthorized(authorizationResult.FailureAdvice);
            }
            try
            {
                var result = await exportService.ExportAll();
                audit.RecordSuccess();
                return Ok(result);
            }
            catch (Exception)
            {
                audit.RecordFailure();
                // throw; keeps the original stack, so the failure is audited and the caller still
                // sees the exception instead of a response.
                throw;
            }
        }

        public async Task<IActionResult> ExportSpecifiedClients(string clientIds)
        {
            // Null or empty input gets 400 and a failure audit before any authorization check, so
            // this case is audited as a plain failure even for callers without view rights.
            if (string.IsNullOrEmpty(clientIds))
            {
                audit.RecordFailure();
                return BadRequest();
            }
            var authorizationResult = await authorizationHandler.CanView(new ImportExportModel { Metadata = new ImportExportMetadata { ExportVersion = versionService.GetCurrentVersion().ToString() } });
            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionExportSpecifiedClients");
                return Unauthorized(authorizationResult.FailureAdvice);
            }
            // Ids are split on commas with no trimming or removal of empties: "a,b" gives two ids,
            // and "a,,b" gives three with an empty middle one.
            var idArray = clientIds.Split(',');
            try
            {
                var result = await exportService.ExportSpecifiedClients(idArray);
                audit.RecordSuccess();
                return Ok(result);
            }
            catch (Exception)
            {
                audit.RecordFailure();
                throw;
            }
        }
    }
}
