/*
 * Combines the four per-kind validators into one IdentityResult for a whole import. Clients are
 * checked against the current system's clients, while protected resources, identity resources and
 * claim types are checked on their own. All errors from failed checks are returned together. Any
 * exception from a validator becomes a single failed result instead of propagating.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators;
using Microsoft.AspNetCore.Identity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import
{
    public class ImportValidator : IImportValidator
    {
        private readonly IClientImportValidator clientValidator;
        private readonly IProtectedResourceImportValidator protectedResourceImportValidator;
        private readonly IIdentityResourceImportValidator identityResourceImportValidator;
        private readonly IClaimTypeImportValidator claimTypeImportValidator;

        public ImportValidator(IClientImportValidator clientValidator,
                               IProtectedResourceImportValidator protectedResourceImportValidator,
                               IIdentityResourceImportValidator identityResourceImportValidator,
                               IClaimTypeImportValidator claimTypeImportValidator)
        {
            this.clientValidator = clientValidator ?? throw new ArgumentNullException(nameof(clientValidator));
            this.protectedResourceImportValidator = protectedResourceImportValidator ?? throw new ArgumentNullException(nameof(protectedResourceImportValidator));
            this.identityResourceImportValidator = identityResourceImportValidator ?? throw new ArgumentNullException(nameof(identityResourceImportValidator));
            this.claimTypeImportValidator = claimTypeImportValidator ?? throw new ArgumentNullException(nameof(claimTypeImportValidator));
        }

        /// <summary>
        /// Null arguments throw before the try, so they are not turned into failed results.
        /// </summary>
        public async Task<IdentityResult> ValidateImport(ImportExportModel import, ImportExportModel currentSystemExport)
        {
            if (import == null)
            {
                throw new ArgumentNullException(nameof(import));
            }

            if (currentSystemExport == null)
            {
                throw new ArgumentNullException(nameof(currentSystemExport));
            }

            try
            {
                // All four checks run even when an earlier one fails, so the caller sees every
                // error at once; only the client check is awaited.
                var results = new List<IdentityResult>();
                results.Add(await clientValidator.ValidateClients(import.Clients, currentSystemExport.Clients));
                results.Add(protectedResourceImportValidator.ValidateResources(import.ProtectedResources));
                results.Add(identityResourceImportValidator.ValidateResources(import.IdentityResources));
                results.Add(claimTypeImportValidator.ValidateClaimTypes(import.ClaimTypes));

                if (results.Any(x => x.Succeeded == false))
                {
                    // Successful results carry no errors, so SelectMany collects only the errors
                    // of the failed checks.
                    return IdentityResult.Failed(results.SelectMany(x => x.Errors).ToArray());
                }
                return IdentityResult.Success;
            }
            catch (Exception e)
            {
                // An exception, such as the claim type validator's ArgumentNullException for a
                // null ClaimTypes list, discards any results already gathered and reports only its
                // message.
                return IdentityResult.Failed(new IdentityError() { Description = e.Message });
            }
        }
    }
}
