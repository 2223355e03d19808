/*
 * Checks each protected resource in an import, and each of its scopes, for a non-blank Name and
 * DisplayName, collecting one error per blank field across the whole list before returning. A null
 * list throws and an empty list succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators;

public class ProtectedResourceImportValidator : IProtectedResourceImportValidator
{
    public IdentityResult ValidateResources(List<ImportExportProtectedResource> exportProtectedResources)
    {
        if(exportProtectedResources == null)
        {
            throw new ArgumentNullException(nameof(exportProtectedResources));
        }

        if (!exportProtectedResources.Any())
        {
            return IdentityResult.Success;
        }

        var errors = new List<IdentityError>();


        foreach (var resource in exportProtectedResources)
        {
            // Empty or whitespace-only values fail like null ones. The errors carry no resource
            // name, so the message alone does not show which entry failed.
            if(String.IsNullOrWhiteSpace(resource.Name))
            {
                errors.Add(new IdentityError { Description = "Resource Name cannot be null" });
            }

            if(String.IsNullOrWhiteSpace(resource.DisplayName))
            {
                errors.Add(new IdentityError { Description = "Resource Display Name cannot be null" });
            }

            // A resource with null or no scopes skips the scope checks and is judged on its own
            // fields only.
            if(resource.Scopes != null && resource.Scopes.Any())
            {
                foreach(var scope in resource.Scopes)
                {
                    if(String.IsNullOrWhiteSpace(scope.Name))
                    {
                        errors.Add(new IdentityError { Description = "Scope Name cannot be null" });
                    }
                    if(String.IsNullOrWhiteSpace(scope.DisplayName))
                    {
                        errors.Add(new IdentityError { Description = "Scope Display Name cannot be null" });
                    }
                }
            }
        }

        if (errors.Any())
        {
            return IdentityResult.Failed(errors.ToArray());
        }

        return IdentityResult.Success;
    }
}
