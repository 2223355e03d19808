/*
 * Synchronously validates a list of imported claim types and returns an IdentityResult.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators;

public interface IClaimTypeImportValidator
{
    IdentityResult ValidateClaimTypes(List<ImportExportClaimType> claimTypes);
}
