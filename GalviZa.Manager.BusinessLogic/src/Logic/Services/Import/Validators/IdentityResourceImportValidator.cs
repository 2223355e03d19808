/*
 * Checks each imported identity resource for a non-blank Name and DisplayName, adding one error
 * for each missing field across the whole list. A null list throws, an empty list succeeds, and
 * any collected error makes the result failed.
 */
using Microsoft.AspNetCore.Identity;
using GalviZa.Manager.BusinessLogic.Entities.Export;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators;

public class IdentityResourceImportValidator : IIdentityResourceImportValidator
{
    public IdentityResult ValidateResources(List<ImportExportIdentityResource> exportIdentityResources)
    {
        if (exportIdentityResources == null)
        {
            throw new ArgumentNullException(nameof(exportIdentityResources));
        }

        if (!exportIdentityResources.Any())
        {
            return IdentityResult.Success;
        }

        var errors = new List<IdentityError>();

        foreach (var r in exportIdentityResources)
        {
            // Whitespace-only values count as missing just as null does, and a resource lacking
            // both fields adds two errors.
            if (string.IsNullOrWhiteSpace(r.Name))
            {
                errors.Add(new()
                {
                    Description = "Resource Name cannot be null"
                });
            }

            if (string.IsNullOrWhiteSpace(r.DisplayName))
            {
                errors.Add(new()
                {
                    Description = "Resource Diplay Name cannot be null"
                });
            }
        }

        if (!errors.Any())
        {
            return IdentityResult.Success;
        }

        return IdentityResult.Failed(errors.ToArray());
    }
}
