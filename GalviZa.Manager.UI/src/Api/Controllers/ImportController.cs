/*
 * Serves two POST endpoints for importing clients: one checks an import payload and reports which
 * resources it contains, the other carries out the import under a client-selection configuration.
 * Each request goes through the same steps in order: input checks, then an authorization check
 * through CanUpdate, then a call to the import service inside a try block. Every branch handled
 * here records one audit entry through the shared audit service before it returns. A version
 * mismatch is recognised by exact comparison of the exception message with a constant, and the
 * reply then carries both the uploaded and the current version.
 */
using System.Reflection;
using GalviZa.Manager.Api.Auditing;
using GalviZa.Manager.Api.Authorization;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.Api.Mappers;
using ImportConfigurationMapper = GalviZa.Manager.Mappers.ImportConfigurationMapper;
using GalviZa.Manager.Api.Models;
using BadRequestWithError = GalviZa.Manager.Models.BadRequestWithError;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Import;
using GalviZa.Manager.BusinessLogic.Logic.Services.Export;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.Api.Controllers;

/// <summary>
/// Import endpoints. Each outcome these methods handle records one audit event before the response
/// is returned. Exceptions not caught here propagate without an audit record.
/// </summary>
// Another generation: its routes are served by GalviZa.Manager.UI.IdentityServer.Controllers.ImportController through ImportInternalController.
[NonController]
public class ImportController : Controller
{
    private readonly IImportService importService;
    private readonly IImportConfigurationMapper importConfigurationMapper;
    private readonly IRecordImportAuditEventsService audit;
    /// <summary>
    /// Supplies the version placed in the authorization model and, in ValidateImport, the current
    /// version reported on a mismatch.
    /// </summary>
    private readonly IAdminUIVersionService versionService;
    private readonly IAuthorizationHandler authorizationHandler;

    /// <summary>
    /// Public constructor that fills in a default mapper and version service and passes everything
    /// to the internal constructor, where all five dependencies can be supplied directly.
    /// </summary>
    public ImportController(IImportService importService, IRecordImportAuditEventsService audit, IAuthorizationHandler authorizationHandler)
        : this(importService, new ImportConfigurationMapper(), audit, new AdminUIVersionService(), authorizationHandler)
    { }

    internal ImportController(IImportService importService, IImportConfigurationMapper importConfigurationMapper, IRecordImportAuditEventsService audit, 
        IAdminUIVersionService versionService, IAuthorizationHandler authorizationHandler)
    {
        // Each dependency is null-checked here, so a missing registration fails when the
        // controller is built rather than partway through a request.
        this.importService = importService ?? throw new ArgumentNullException(nameof(importService));
        this.importConfigurationMapper = importConfigurationMapper ?? throw new ArgumentNullException(nameof(importConfigurationMapper));
        this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
        this.versionService = versionService ?? throw new ArgumentNullException(nameof(versionService));
        this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
    }
    
    /// <summary>
    /// This endpoint validates the import for consistency and to display the clients which can be imported to the UI
    /// </summary>
    /// <param name="validateImport">See Import.md in Documentation folder for guidance on the import json structure</param>
    [HttpPost("clients/import/validate")]
    [ProducesResponseType(typeof(ValidateImportResultsDto),200)]
    [ProducesResponseType(400)]
    [Consumes("application/vnd.adminui.import-clients-validation-v1+json")]
    [Produces("application/vnd.adminui.import-clients-validation-result-v1+json")]
    public async Task<IActionResult> ValidateImport([FromBody]ValidateImportDto validateImport)
    {
        // A body that could not be bound arrives as null; it is audited and rejected before
        // authorization is consulted.
        if (validateImport == null)
        {
            audit.RecordFailure(AuditActions.ActionValidateImport);
            return new BadRequestWithError(ImportErrorConstants.ImportNull, "Error occured while attempting to read import json");
        }

        // The authorization check is given a model holding only the current version's string form,
        // not the uploaded payload, so its decision does not depend on what the caller sent.
        var authorizationResult = await authorizationHandler.CanUpdate(new ImportExportModel{Metadata = new ImportExportMetadata{ExportVersion = versionService.GetCurrentVersion().ToString()}});
        if (!authorizationResult.IsAuthorized)
        {
            // Refusals use a separate audit method, which keeps them apart from invalid-input
            // failures.
            audit.RecordUnauthorizedFailure(AuditActions.ActionValidateImport);
            return Unauthorized(authorizationResult.FailureAdvice);
        }
        
        try
        {
            var importResources = await importService.ValidateImport(validateImport.Import);
            audit.RecordImportValidationSuccess();
            return Ok(new ValidateImportResultsDto{ImportResources = importResources});
        }
        catch (ImportValidationFailedException ex)
        {
            audit.RecordFailure(AuditActions.ActionValidateImport);
            // Only an exact match with the mismatch constant gets the WrongVersion code; any other
            // validation message falls through to the generic ValidateImport error.
            if (ex.Message == ImportExportConstants.ImportVersionMismatch)
            {
                var currentVersion = versionService.GetCurrentVersion();
                return new BadRequestWithError(ImportErrorConstants.WrongVersion, ex.Message,
                    new List<string> {validateImport.Import.Metadata.ExportVersion, $"{currentVersion.Major}.{currentVersion.Minor}.{currentVersion.MajorRevision}"});
            }
            
            return new BadRequestWithError(ImportErrorConstants.ValidateImport, ex.Message);
        }
    }

    /// <summary>
    /// This endpoint carries out the import according to the configuration supplied in the payload
    /// </summary>
    /// <param name="completeImport">See Import.md in Documentation folder for guidance on the import json structure</param>
    [HttpPost("clients/import")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [Consumes("application/vnd.adminui.import-clients-v1+json")]
    public async Task<IActionResult> CompleteImport([FromBody]CompleteImportDto? completeImport)
    {
        // The three input checks run before authorization, so malformed requests are audited as
        // ordinary failures whatever the caller's rights. Unlike ValidateImport, they return plain
        // BadRequest messages with no error code.
        if (completeImport == null)
        {
            audit.RecordFailure(AuditActions.ActionImport);
            return BadRequest("Error occured while attempting to read import json");
        }
        if (completeImport.ImportConfig == null)
        {
            audit.RecordFailure(AuditActions.ActionImport);
            return BadRequest("Import configuration missing or could not be read");
        }
        // A configuration that selects no clients counts as a failure rather than a no-op import.
        if (!completeImport.ImportConfig.Clients.Any())
        {
            audit.RecordFailure(AuditActions.ActionImport);
            return BadRequest("No clients selected to import in import configuration");
        }

        var authorizationResult = await authorizationHandler.CanUpdate(new ImportExportModel{Metadata = new ImportExportMetadata{ExportVersion = versionService.GetCurrentVersion().ToString()}});
        if (!authorizationResult.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure(AuditActions.ActionImport);
            return Unauthorized(authorizationResult.FailureAdvice);
        }
        
        try
        {
            // Mapping runs inside the try, so a handled exception thrown while mapping gets the
            // same audit entry and response as one thrown by the import itself.
            var systemImportConfiguration = importConfigurationMapper.MapToServiceImportConfiguration(completeImport.ImportConfig);
            var auditReport = await importService.Import(completeImport.Import, systemImportConfiguration);
            // The report returned by the import service is passed unchanged to the success audit
            // entry.
            audit.RecordCompleteImportSuccess(auditReport);
            return Ok();
        }
        catch (ImportValidationFailedException ex)
        {
            audit.RecordFailure(AuditActions.ActionImport);
            if (ex.Message == ImportExportConstants.ImportVersionMismatch)
            {
                // This branch reads the current version from the executing assembly instead of the
                // version service used in ValidateImport.
                var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                return new BadRequestWithError(ImportErrorConstants.WrongVersion, ex.Message, 
                    new List<string> {completeImport.Import.Metadata.ExportVersion, $"{currentVersion.Major}.{currentVersion.Minor}.{currentVersion.MajorRevision}"});
            }
            
            // Other validation failures return only the exception message, with no error code.
            return BadRequest(ex.Message);
        }
        catch (DbUpdateException ex)
        {
            audit.RecordFailure(AuditActions.ActionImport);
            // The inner exception's message is preferred when there is one; otherwise the outer
            // message is returned.
            return BadRequest(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
