/*
 * Checks imported identity resources for a non-blank name and display name, collecting one error
 * per missing field across all resources and returning a single combined IdentityResult.
 */
using Microsoft.AspNetCore.Identity;
using System;
using System.Collections.Generic;
using System.Linq;
using GalviZa.Manager.BusinessLogic.Entities.Export;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators
{
    public class IdentityResourceImportValidator : IIdentityResourceImportValidator
    {
        public IdentityResourceImportValidator()
        {

        }

        public IdentityResult ValidateResources(List<ImportExportIdentityResource> exportIdentityResources)
        {
            if (exportIdentityResources == null) throw new ArgumentNullException(nameof(exportIdentityResources));
            // A null list is a caller error, while an empty list is valid and succeeds.
            if (!exportIdentityResources.Any()) return IdentityResult.Success;

            List<IdentityError> errors = new();

            foreach (var resource in exportIdentityResources)
            {
                // IsNullOrWhiteSpace rejects empty and whitespace-only values as well as null; a
                // resource missing both fields gives two errors, and the messages don't say which
                // resource failed.
                if (string.IsNullOrWhiteSpace(resource.Name))
                {
                    errors.Add(new IdentityError(){Description = $"Resource Name cannot be null"});
                }

                if (string.IsNullOrWhiteSpace(resource.DisplayName))
                {
                    errors.Add(new IdentityError(){Description = $"Resource Diplay Name cannot be null"});
                }
            }

            if (!errors.Any()) return IdentityResult.Success;
            else return IdentityResult.Failed(errors.ToArray());
        }
    }
}
