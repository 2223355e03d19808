/*
 * Checks a list of incoming identity resources synchronously and returns the outcome as an
 * IdentityResult.
 */
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators
{
    public interface IIdentityResourceImportValidator
    {
        IdentityResult ValidateResources(List<ImportExportIdentityResource> exportIdentityResources);
    }
}
