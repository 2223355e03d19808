/*
 * Checks the claim types of an import: a null list throws, an empty list succeeds, and otherwise
 * every name must be unique and non-blank. Duplicate errors come first, followed by one error per
 * blank name, all merged into one failed result.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import;
using Microsoft.AspNetCore.Identity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators
{
    public class ClaimTypeImportValidator : IClaimTypeImportValidator
    {
        private readonly IImportClientMapper mapper;

        public ClaimTypeImportValidator(IImportClientMapper mapper)
        {
            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public IdentityResult ValidateClaimTypes(List<ImportExportClaimType> claimTypes)
        {
            if (claimTypes == null)
            {
                throw new ArgumentNullException(nameof(claimTypes));
            }

            if(!claimTypes.Any())
            {
                return IdentityResult.Success;
            }

            var errors = new List<IdentityResult>();
            errors.Add(CheckForDuplicates(claimTypes));

            foreach (var claimType in claimTypes)
            {
                // The name is read from the mapper's result for each claim type, not from the
                // import item directly. Each blank name adds its own identical error.
                if (string.IsNullOrWhiteSpace(mapper.MapExportClaimType(claimType).Name))
                {
                    errors.Add(IdentityResult.Failed(new IdentityError()
                    {
                        Description = "Claim type name cannot be null"
                    }));
                }
            }

            if (errors.Any(x => x.Succeeded == false))
            {
                return IdentityResult.Failed(errors.SelectMany(x => x.Errors).ToArray());
            }

            return IdentityResult.Success;
        }

        /// <summary>
        /// Names are compared exactly, so "Role" and "role" are not duplicates. For names a, b, a,
        /// a, group a yields a, a after Skip(1), Distinct reduces that to one a, and one error is
        /// reported.
        /// </summary>
        private IdentityResult CheckForDuplicates(List<ImportExportClaimType> claimTypes)
        {
            var duplicates = claimTypes.Select(x => x.Name)
                .GroupBy(x => x)
                .SelectMany(x => x.Skip(1))
                .Distinct()
                .ToList();

            if (duplicates.Count != 0)
            {
                List<IdentityError> duplicateIssues = new List<IdentityError>();
                foreach (var duplicate in duplicates)
                {
                    duplicateIssues.Add(new IdentityError()
                    {
                        Description = $"Error: duplicate claim type found with name '{duplicate}'"
                    });
                }
                return IdentityResult.Failed(duplicateIssues.ToArray());
            }

            return IdentityResult.Success;
        }
    }
}
