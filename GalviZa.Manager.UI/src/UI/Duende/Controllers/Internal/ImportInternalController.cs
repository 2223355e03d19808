/*
 * Handles import requests that arrive through IImportInternalController, in two steps.
 * ValidateImport runs the import service's validation on a payload and returns the resources it
 * reports. CompleteImport maps the chosen configuration to the service's form and performs the
 * import. Both reject missing input with 400 before checking update permission on a
 * version-stamped ImportExportModel, and each handled outcome records one audit event. A
 * validation failure becomes a 400 response, and a version-mismatch message gets a WrongVersion
 * error listing the payload's version and the server's.
 */
using System;
using GalviZa.Manager.Api.Mappers;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Import;
using GalviZa.Manager.BusinessLogic.Logic.Services.Export;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators;
using GalviZa.Manager.Mappers;
using GalviZa.Manager.Models;
using GalviZa.Manager.UI.Duende.Services.Auditing;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.UI.Duende.Controllers.Internal
{
    /// <summary>
    /// Serves the internal import endpoints. ValidateImport only checks a payload, while
    /// CompleteImport writes it. Both need update permission, and each outcome records one audit
    /// event.
    /// </summary>
    // Reached through its interface only, not routed (the UI controller serves the routes).
    [NonController]
    public class ImportInternalController : ControllerBase, IImportInternalController
    {
        private readonly IImportService importService;
        private readonly IImportConfigurationMapper importConfigurationMapper;
        private readonly IRecordImportAuditEventsService audit;
        private readonly IAdminUIVersionService versionService;
        private readonly IAuthorizationHandler authorizationHandler;

        /// <summary>
        /// The public constructor supplies a new AdminUIVersionService. The internal overload
        /// accepts the version service as a parameter and rejects any null dependency.
        /// </summary>
        public ImportInternalController(IImportService importService, IRecordImportAuditEventsService audit, IAuthorizationHandler authorizationHandler, IImportConfigurationMapper importConfigurationMapper)
            : this(importService, importConfigurationMapper, audit, new AdminUIVersionService(), authorizationHandler)
        {
        }

        internal ImportInternalController(IImportService importService, IImportConfigurationMapper importConfigurationMapper, IRecordImportAuditEventsService audit, IAdminUIVersionService versionService, IAuthorizationHandler authorizationHandler)
        {
            this.importService = importService ?? throw new ArgumentNullException(nameof(importService));
            this.importConfigurationMapper = importConfigurationMapper ?? throw new ArgumentNullException(nameof(importConfigurationMapper));
            this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
            this.versionService = versionService ?? throw new ArgumentNullException(nameof(versionService));
            this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
        }

        public async Task<IActionResult> ValidateImport(ValidateImportDto validateImport)
        {
            if (validateImport == null)
            {
                audit.RecordFailure("ActionValidateImport");
                return new BadRequestWithError(ImportErrorConstants.ImportNull, "Error occured while attempting to read import json");
            }

            // Only the current version is placed on the model passed to CanUpdate, so the payload
            // itself takes no part in the authorization decision.
            var authorizationResult = await authorizationHandler.CanUpdate(new ImportExportModel { Metadata = new ImportExportMetadata { ExportVersion = versionService.GetCurrentVersion().ToString() } });
            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionValidateImport");
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            try
            {
                var result = await importService.ValidateImport(validateImport.Import);
                audit.RecordImportValidationSuccess();
                return Ok(new ValidateImportResultsDto
                {
                    ImportResources = result
                });
            }
            catch (ImportValidationFailedException ex)
            {
                audit.RecordFailure("ActionValidateImport");
                // The exception message is compared with ImportVersionMismatch to choose the
                // error. Only an exact match yields WrongVersion with both versions, and any other
                // validation message becomes a ValidateImport error.
                if (ex.Message == ImportExportConstants.ImportVersionMismatch)
                {
                    var currentVersion = versionService.GetCurrentVersion();
                    return new BadRequestWithError(ImportErrorConstants.WrongVersion, ex.Message, new List<string> { validateImport.Import.Metadata.ExportVersion, $"{currentVersion.Major}.{currentVersion.Minor}.{currentVersion.MajorRevision}" });
                }

                return new BadRequestWithError(ImportErrorConstants.ValidateImport, ex.Message);
            }
        }

        public async Task<IActionResult> CompleteImport(CompleteImportDto completeImport)
        {
            if (completeImport == null)
            {
                audit.RecordFailure("ActionImport");
                return BadRequest("Error occured while attempting to read import json");
            }

            if (completeImport.ImportConfig == null)
            {
                audit.RecordFailure("ActionImport");
                return BadRequest("Import configuration missing or could not be read");
            }

            // An empty client selection is rejected with 400 before authorization, so the service
            // is never asked to import nothing.
            if (!completeImport.ImportConfig.Clients.Any())
            {
                audit.RecordFailure("ActionImport");
                return BadRequest("No clients selected to import in import configuration");
            }

            // The three input checks above run first, so malformed requests are audited as
            // ActionImport failures even when the caller lacks update rights.
            var authorizationResult = await authorizationHandler.CanUpdate(new ImportExportModel { Metadata = new ImportExportMetadata { ExportVersion = versionService.GetCurrentVersion().ToString() } });
            if (!authorizationResult.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure("ActionValidateImport");
                return Unauthorized(authorizationResult.FailureAdvice);
            }

            try
            {
                // The UI configuration is mapped to the service's form first. The service receives
                // the raw import together with this mapped configuration and returns the report
                // that the success audit records.
                var importServiceConfig = importConfigurationMapper.MapToServiceImportConfiguration(completeImport.ImportConfig);
                var importAuditReport = await importService.Import(completeImport.Import, importServiceConfig);
                audit.RecordCompleteImportSuccess(importAuditReport);
                return Ok();
            }
            catch (ImportValidationFailedException ex)
            {
                audit.RecordFailure("ActionImport");
                if (ex.Message == ImportExportConstants.ImportVersionMismatch)
                {
                    // Here the server version comes from the executing assembly, falling back to
                    // 0.0 when it has none. It is then formatted the same way as in
                    // ValidateImport.
                    var currentVersion = Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0);
                    return new BadRequestWithError(ImportErrorConstants.WrongVersion, ex.Message, new List<string> { completeImport.Import.Metadata.ExportVersion, $"{currentVersion.Major}.{currentVersion.Minor}.{currentVersion.MajorRevision}" });
                }

                // Other validation messages are returned as plain 400 text, without the error-code
                // wrapper that ValidateImport uses.
                return BadRequest(ex.Message);
            }
            catch (DbUpdateException ex)
            {
                audit.RecordFailure("ActionImport");
                // A database update failure answers 400 with the inner exception's message when
                // one exists, otherwise the outer message. Exception types not caught here
                // propagate without an audit.
                return BadRequest(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
