/*
 * Synchronously validates a list of imported protected resources and returns an IdentityResult.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators;

public interface IProtectedResourceImportValidator
{
    IdentityResult ValidateResources(List<ImportExportProtectedResource> exportProtectedResources);
}
