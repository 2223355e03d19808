/*
 * Checks a list of incoming protected resources synchronously and returns the outcome as an
 * IdentityResult.
 */
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators
{
    public interface IProtectedResourceImportValidator
    {
        IdentityResult ValidateResources(List<ImportExportProtectedResource> exportProtectedResources);
    }
}
