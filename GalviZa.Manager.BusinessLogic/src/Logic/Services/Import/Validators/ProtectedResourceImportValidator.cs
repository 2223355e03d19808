/*
 * Checks imported protected resources and their scopes for non-blank names and display names,
 * gathering every error into one result instead of stopping at the first. A null list throws and
 * an empty list succeeds. The error messages carry no resource identifier, so they do not say
 * which resource failed.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators;

public class ProtectedResourceImportValidator : IProtectedResourceImportValidator
{
    public IdentityResult ValidateResources(List<ImportExportProtectedResource> exportProtectedResources)
    {
        if (exportProtectedResources == null)
        {
            throw new ArgumentNullException(nameof(exportProtectedResources));
        }

        if (!exportProtectedResources.Any())
        {
            return IdentityResult.Success;
        }

        var errors = new List<IdentityError>();

        foreach (var r in exportProtectedResources)
        {
            // Example: a resource with a blank Name and two scopes lacking DisplayName yields
            // three errors.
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
                    Description = "Resource Display Name cannot be null"
                });
            }

            // Scopes are optional, so a null or empty scope list adds no errors, while each listed
            // scope is checked for the same two fields as its resource.
            if(r.Scopes != null && r.Scopes.Any())
            {
                foreach (var s in r.Scopes)
                {
                    if (string.IsNullOrWhiteSpace(s.Name))
                    {
                        errors.Add(new IdentityError()
                        {
                            Description = "Scope Name cannot be null"
                        });
                    }

                    if (string.IsNullOrWhiteSpace(s.DisplayName))
                    {
                        errors.Add(new IdentityError()
                        {
                            Description = "Scope Display Name cannot be null"
                        });
                    }
                }
            }
        }

        if (!errors.Any())
        {
            return IdentityResult.Success;
        }

        return IdentityResult.Failed(errors.ToArray());
    }
}
