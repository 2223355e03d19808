using System;
using GalviZa.Manager.Api.Mappers;
using GalviZa.Manager.UI.Duende.Services.Auditing;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.Auditing;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Import;
using GalviZa.Manager.BusinessLogic.Logic.Services.Export;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators;
using GalviZa.Manager.Mappers;
using GalviZa.Manager.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.Controllers;

/// <summary>
/// API Controller for performing import operations
/// </summary>
// Another generation: its routes are served by GalviZa.Manager.UI.IdentityServer.Controllers.ImportController through ImportInternalController.
[NonController]
public class ImportController : Controller
{
    private readonly IImportService importService;
    private readonly IImportConfigurationMapper importConfigurationMapper;
    private readonly IRecordImportAuditEventsService audit;
    private readonly IAdminUIVersionService versionService;
    private readonly IAuthorizationHandler authorizationHandler;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="importService">Import Service</param>
    /// <param name="audit">Audit service</param>
    /// <param name="authorizationHandler">Authorization service</param>
    public ImportController(
        IImportService importService,
        IRecordImportAuditEventsService audit,
        IAuthorizationHandler authorizationHandler
    ) : this(importService, new ImportConfigurationMapper(), audit, new AdminUIVersionService(), authorizationHandler)
    {
    }

    /// <summary>
    /// The public constructor builds the mapper and version service itself. This one takes all five
    /// dependencies, so every null check happens in one place.
    /// </summary>
    internal ImportController(
        IImportService importService,
        IImportConfigurationMapper importConfigurationMapper,
        IRecordImportAuditEventsService audit,
        IAdminUIVersionService versionService,
        IAuthorizationHandler authorizationHandler
    )
    {
        this.importService = importService ?? throw new ArgumentNullException(nameof(importService));
        this.importConfigurationMapper = importConfigurationMapper ?? throw new ArgumentNullException(nameof(importConfigurationMapper));
        this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
        this.versionService = versionService ?? throw new ArgumentNullException(nameof(versionService));
        this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
    }

    /// <summary>
    /// Deserializes and validates uploaded import json file and returns results of validation checks
    /// </summary>
    /// <param name="validateImport">Import to validate</param>
    [HttpPost("clients/import/validate")]
    [ProducesResponseType(typeof(ValidateImportResultsDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [Consumes("application/vnd.adminui.import-clients-validation-v1+json")]
    [Produces("application/vnd.adminui.import-clients-validation-result-v1+json")]
    public async Task<IActionResult> ValidateImport([FromBody]ValidateImportDto? validateImport)
    {
        // if we have a null import then validation failed, readjson in middleware fails
        if (validateImport is null)
        {
            audit.RecordFailure("ActionValidateImport");
            return new BadRequestWithError(ImportErrorConstants.ImportNull, "Error occured while attempting to read import json");
        }

        //Check the can update authorization policy
        var auth = await authorizationHandler.CanUpdate(new ImportExportModel
        {
            Metadata = new ImportExportMetadata
            {
                ExportVersion = versionService.GetCurrentVersion().ToString()
            }
        });

        // if unauthorized return
        if (!auth.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionValidateImport");
            return Unauthorized(auth.FailureAdvice);
        }

        // otherwise validate import
        try
        {
            // Validation only reports which resources the file contains. Nothing is created until
            // CompleteImport runs.
            var importResources = await importService.ValidateImport(validateImport.Import);
            audit.RecordImportValidationSuccess();
            return Ok(new ValidateImportResultsDto
            {
                ImportResources = importResources
            });
        }
        catch (ImportValidationFailedException e)
        {
            audit.RecordFailure("ActionValidateImport");

            // The version mismatch is recognised only by comparing the exception message with this
            // constant, so the service must throw with exactly that text for the WrongVersion
            // error to be returned.
            if (e.Message == ImportExportConstants.ImportVersionMismatch)
            {
                var currentVersion = versionService.GetCurrentVersion();
                return new BadRequestWithError(ImportErrorConstants.WrongVersion, e.Message, new List<string>
                {
                    validateImport.Import.Metadata.ExportVersion,
                    $"{currentVersion.Major}.{currentVersion.Minor}.{currentVersion.MajorRevision}"
                });
            }

            return new BadRequestWithError(ImportErrorConstants.ValidateImport, e.Message);
        }
    }

    /// <summary>
    /// Resource Configurations and actual import json in request and attempts to create
    /// resources on identity server configured in connection string.
    /// </summary>
    /// <param name="completeImport">Import and its configuration</param>
    /// <returns>Resource summary object</returns>
    [HttpPost("clients/import")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [Consumes("application/vnd.adminui.import-clients-v1+json")]
    public async Task<IActionResult> CompleteImport([FromBody]CompleteImportDto? completeImport)
    {
        // if we have a null import then validation failed, readjson in middleware fails
        if (completeImport is null)
        {
            audit.RecordFailure("ActionImport");
            return BadRequest("Error occured while attempting to read import json");
        }

        //If import is missing config return a bad request
        if (completeImport.ImportConfig is null)
        {
            audit.RecordFailure("ActionImport");
            return BadRequest("Import configuration missing or could not be read");
        }

        //If the import config does not have any clients return a bad request
        if (!completeImport.ImportConfig.Clients.Any())
        {
            audit.RecordFailure("ActionImport");
            return BadRequest("No clients selected to import in import configuration");
        }

        //Check the can update authorization policy
        var auth = await authorizationHandler.CanUpdate(new ImportExportModel
        {
            Metadata = new ImportExportMetadata
            {
                ExportVersion = versionService.GetCurrentVersion().ToString()
            }
        });

        // if unauthorized return
        if (!auth.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionImport");
            return Unauthorized(auth.FailureAdvice);
        }

        // otherwise import
        try
        {
            var serviceConfig = importConfigurationMapper.MapToServiceImportConfiguration(completeImport.ImportConfig);
            // Success is audited only after Import returns a report. Only validation and database
            // update exceptions are caught below; any other exception propagates with no audit
            // record.
            var auditReport = await importService.Import(completeImport.Import, serviceConfig);

            audit.RecordCompleteImportSuccess(auditReport);

            return Ok();
        }
        catch (ImportValidationFailedException validationEx)
        {
            audit.RecordFailure("ActionImport");

            if (validationEx.Message == ImportExportConstants.ImportVersionMismatch)
            {
                //get version number from assembly
                var ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version!;

                return new BadRequestWithError(ImportErrorConstants.WrongVersion, validationEx.Message, new List<string>
                {
                    completeImport.Import.Metadata.ExportVersion,
                    $"{ver.Major}.{ver.Minor}.{ver.MajorRevision}"
                });
            }

            return BadRequest(validationEx.Message);
        }
        catch (DbUpdateException e)
        {
            audit.RecordFailure("ActionImport");
            // The inner exception usually holds the database provider's error, so its message is
            // returned first. The outer message is used when there is no inner exception.
            return BadRequest(e.InnerException?.Message ?? e.Message);
        }
    }
}
