/*
 * Checks imported protected resources and their scopes for non-blank names and display names,
 * gathering every failure into one IdentityResult rather than stopping at the first. The logic
 * mirrors the identity resource check, with an extra pass over each resource's scopes.
 */
using Microsoft.AspNetCore.Identity;
using System;
using System.Collections.Generic;
using System.Linq;
using GalviZa.Manager.BusinessLogic.Entities.Export;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators
{
    public class ProtectedResourceImportValidator : IProtectedResourceImportValidator
    {
        public IdentityResult ValidateResources(List<ImportExportProtectedResource> exportProtectedResources)
        {
            if (exportProtectedResources == null) throw new ArgumentNullException(nameof(exportProtectedResources));

            // An empty list succeeds, while a null list throws.
            if (!exportProtectedResources.Any()) return IdentityResult.Success;

            List<IdentityError> errors = new();

            foreach (var resource in exportProtectedResources)
            {
                if (string.IsNullOrWhiteSpace(resource.Name))
                {
                    errors.Add(new IdentityError() { Description = $"Resource Name cannot be null" });
                }

                if (string.IsNullOrWhiteSpace(resource.DisplayName))
                {
                    errors.Add(new IdentityError() { Description = $"Resource Display Name cannot be null" });
                }

                // A null or empty Scopes collection is skipped, so a resource needs no scopes to
                // pass.
                if (resource.Scopes != null && resource.Scopes.Any())
                {
                    foreach (var scope in resource.Scopes)
                    {
                        // Each scope adds up to two errors; three resources with two blank scopes
                        // each yield twelve scope errors, none naming its resource.
                        if (string.IsNullOrWhiteSpace(scope.Name))
                        {
                            errors.Add(new IdentityError() { Description = $"Scope Name cannot be null" });
                        }

                        if (string.IsNullOrWhiteSpace(scope.DisplayName))
                        {
                            errors.Add(new IdentityError() { Description = $"Scope Display Name cannot be null" });
                        }
                    }
                }
            }

            if (!errors.Any()) return IdentityResult.Success;
            else return IdentityResult.Failed(errors.ToArray());
        }
    }
}
