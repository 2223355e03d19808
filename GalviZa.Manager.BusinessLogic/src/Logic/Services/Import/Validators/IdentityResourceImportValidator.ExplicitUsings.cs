/*
 * Checks that every identity resource in an import has a non-blank Name and DisplayName, adding
 * one error per blank field; a null list throws and an empty list succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators;

public class IdentityResourceImportValidator : IIdentityResourceImportValidator
{
    public IdentityResult ValidateResources(List<ImportExportIdentityResource> exportIdentityResources)
    {
        if(exportIdentityResources == null)
        {
            throw new ArgumentNullException(nameof(exportIdentityResources));
        }

        if (!exportIdentityResources.Any())
        {
            return IdentityResult.Success;
        }

        var errors = new List<IdentityError>();

        foreach (var resource in exportIdentityResources)
        {
            // IsNullOrWhiteSpace also rejects empty and whitespace-only values. The messages do
            // not name the resource, so two resources missing a name give two identical errors.
            if(String.IsNullOrWhiteSpace(resource.Name))
            {
                errors.Add(new IdentityError { Description = "Resource Name cannot be null" });
            }
            if (String.IsNullOrWhiteSpace(resource.DisplayName))
            {
                errors.Add(new IdentityError { Description = "Resource Diplay Name cannot be null" });
            }
        }
          
        if (errors.Any())
        {
            return IdentityResult.Failed(errors.ToArray());
        }

        return IdentityResult.Success;
    }
}
