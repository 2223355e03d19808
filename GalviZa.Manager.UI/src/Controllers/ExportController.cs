/*
 * Exports client configuration through two POST actions, one for all clients and one for a
 * comma-separated selection, each returning the export service's model. Each action first asks the
 * authorization handler whether the caller may view a model carrying only the current Admin UI
 * version. When that check fails, the action returns 401 with the handler's advice. Every outcome
 * is reported to the audit service: an unauthorized attempt with an action name, success after the
 * export, and failure before an exception is rethrown. The version service is built by the
 * constructor rather than injected.
 */
using GalviZa.Manager.Authorization;
using GalviZa.Manager.UI.Duende.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.Auditing;
using GalviZa.Manager.BusinessLogic.Logic.Services.Export;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GalviZa.Manager.Controllers
{
    /// <summary>
    /// Provides export endpoints to support exporting client configuration data from Admin UI.
    /// </summary>
    // Another generation: its routes are served by GalviZa.Manager.UI.IdentityServer.Controllers.ExportController through ExportInternalController.
    [NonController]
    public class ExportController : ControllerBase
    {
        private readonly IExportService exportService;
        private readonly IRecordExportAuditEventsService audit;
        private readonly IAuthorizationHandler authorizationHandler;
        private readonly IAdminUIVersionService versionService;

        public ExportController(IExportService exportService, IRecordExportAuditEventsService audit, IAuthorizationHandler authorizationHandler)
        {
            // Each injected dependency is required, so a null one throws at construction rather
            // than at request time.
            this.exportService = exportService ?? throw new ArgumentNullException(nameof(exportService));
            this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
            this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));

            versionService = new AdminUIVersionService();
        }

        /// <summary>
        /// Exports all Clients
        /// </summary>
        /// <returns>Export model <see cref="ImportExportModel"/> which contains data.</returns>
        [HttpPost("clients/export")]
        [ProducesResponseType((int)System.Net.HttpStatusCode.OK)]
        [Consumes("application/vnd.adminui.export-clients-all-v3+json", "application/x-www-form-urlencoded")]
        [Produces("application/vnd.adminui.export-clients-v3+json")]
        public async Task<IActionResult> ExportAllClients()
        {
            // Authorization is judged on a new model whose metadata holds only the current version
            // string, so no client data is read before the check passes.
            var authorizationResult = await authorizationHandler.CanView(new ImportExportModel()
            {
                Metadata = new ImportExportMetadata()
                {
                    ExportVersion = versionService.GetCurrentVersion().ToString()
                }
            });

            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionExportAllClients");
                
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            try
            {
                // The export is awaited inside the try so its failures are audited, and
                // RecordSuccess runs only after it returns.
                var exportModel = await exportService.ExportAll();

                audit.RecordSuccess();

                return Ok(exportModel);
            }
            catch (Exception)
            {
                audit.RecordFailure();
                // A bare throw keeps the original stack trace after the failure has been audited.
                throw;
            }
        }

        /// <summary>
        /// Exports specified clients only with list of client ids
        /// </summary>
        /// <param name="clientIds">List of string client ids</param>
        [HttpPost("clients/export/specified")]
        [ProducesResponseType((int)System.Net.HttpStatusCode.OK)]
        [ProducesResponseType((int)System.Net.HttpStatusCode.BadRequest)]
        [Consumes("application/vnd.adminui.export-specified-clients-v3+json", "application/x-www-form-urlencoded")]
        [Produces("application/vnd.adminui.export-clients-v3+json")]
        public async Task<IActionResult> ExportSpecifiedClients(
            [FromForm] string clientIds)
        {
            // A null or empty list is rejected and audited as a plain failure before authorization
            // is checked.
            if (string.IsNullOrEmpty(clientIds))
            {
                audit.RecordFailure();
                
                return BadRequest();
            }
            
            var authorizationResult = await authorizationHandler.CanView(new ImportExportModel()
            {
                Metadata = new ImportExportMetadata()
                {
                    ExportVersion = versionService.GetCurrentVersion().ToString()
                }
            });

            if (!authorizationResult.IsAuthorized)
            {
                // This action name separates this endpoint's unauthorized attempts from those of
                // ExportAllClients in the audit.
                audit.RecordUnauthorizedFailure("ActionExportSpecifiedClients");
                
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            // The split uses commas only, with no trimming and no dropping of empty entries: "a,
            // b,,c" gives "a", " b", "" and "c", and all of them are passed on unchanged.
            var clientsIdsSplit = clientIds.Split(',');

            try
            {
                var exportModel = await exportService.ExportSpecifiedClients(clientsIdsSplit);

                audit.RecordSuccess();

                return Ok(exportModel);
            }
            catch (Exception)
            {
                audit.RecordFailure();
                
                throw;
            }
        }
    }
}
