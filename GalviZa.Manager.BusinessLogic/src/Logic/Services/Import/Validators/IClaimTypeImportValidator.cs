/*
 * Checks a list of incoming claim types synchronously and returns the outcome as an
 * IdentityResult.
 */
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators
{
    public interface IClaimTypeImportValidator
    {
        IdentityResult ValidateClaimTypes(List<ImportExportClaimType> claimTypes);
    }
}
