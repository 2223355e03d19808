/*
 * Synchronously validates a list of imported identity resources and returns an IdentityResult.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators;

public interface IIdentityResourceImportValidator
{
    IdentityResult ValidateResources(List<ImportExportIdentityResource> exportIdentityResources);
}
