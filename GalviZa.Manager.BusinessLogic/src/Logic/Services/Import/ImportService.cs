/*
 * Checks and applies an import of clients and their related resources against the live system.
 * Both public entry points first take a full export of the current system and pass it, with the
 * import, to the validator. A failed result is raised as ImportValidationFailedException built
 * from the joined error descriptions. ValidateImport also rejects files from a newer version and
 * returns the filter's preview rows. Import instead narrows the model to the configured clients
 * and what they reach, then hands it to the batch creator for the audit report.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Import;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services.Export;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators;
using Microsoft.AspNetCore.Identity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import
{
    public class ImportService : IImportService
    {
        private readonly IImportValidator validator;
        private readonly IImportFilter filter;
        private readonly IImportBatchCreator importBatchCreator;
        private readonly IFullExportService exportService;
        private readonly IAdminUIVersionService versionService;

        /// <summary>
        /// The public constructor supplies a new AdminUIVersionService. The internal one takes any
        /// version service, which is the only source of the current version.
        /// </summary>
        public ImportService(IImportValidator validator,
                             IImportFilter filter,
                             IImportBatchCreator importBatchCreator,
                             IFullExportService exportService) : this(validator, filter, importBatchCreator, exportService, new AdminUIVersionService())
        { }

        internal ImportService(IImportValidator validator,
                               IImportFilter filter,
                               IImportBatchCreator importBatchCreator,
                               IFullExportService exportService,
                               IAdminUIVersionService versionService)
        {
            this.validator = validator ?? throw new ArgumentNullException(nameof(validator));
            this.filter = filter ?? throw new ArgumentNullException(nameof(filter));
            this.importBatchCreator = importBatchCreator ?? throw new ArgumentNullException(nameof(importBatchCreator));
            this.exportService = exportService ?? throw new ArgumentNullException(nameof(exportService));
            this.versionService = versionService ?? throw new ArgumentNullException(nameof(versionService));
        }

        public async Task<List<ImportResourceDto>> ValidateImport(ImportExportModel clientsImport)
        {
            if (clientsImport == null)
            {
                throw new ArgumentNullException(nameof(clientsImport));
            }

            // The version is checked before the system export, so a file from a newer version is
            // rejected without exporting anything.
            if (!ValidateImportVersion(clientsImport.Metadata))
            {
                throw new ImportValidationFailedException(ImportExportConstants.ImportVersionMismatch);
            }

            // The same snapshot feeds both the validator and the filter, so both compare against
            // one state of the system.
            var currentSystemExport = await exportService.ExportFullSystem();
            var validationResult = await validator.ValidateImport(clientsImport, currentSystemExport);
            if (!validationResult.Succeeded)
            {
                throw new ImportValidationFailedException(CreateErrorMessage(validationResult));
            }

            return filter.FilterImport(clientsImport, currentSystemExport);
        }

        /// <summary>
        /// Parses ExportVersion with System.Version and accepts it when it is not newer than the
        /// current version; for example, "2.0.0" against a current 1.9.5 returns false. A null
        /// Metadata or a missing or malformed version string throws inside the try. That exception
        /// is rethrown as ImportValidationFailedException with the original message rather than
        /// returning false.
        /// </summary>
        private bool ValidateImportVersion(ImportExportMetadata importMetadata)
        {
            Version importedVersion;
            try
            {
                importedVersion = new Version(importMetadata.ExportVersion);
            }
            catch (Exception e)
            {
                //An error here is most likley because the export version was not in a valid x.y.z format
                throw new ImportValidationFailedException(e.Message);
            }

            var currentVersion = versionService.GetCurrentVersion();
            // System.Version treats a missing part as lower, so "1.2" counts as older than "1.2.0"
            // and is accepted.
            return importedVersion <= currentVersion;
        }

        private string CreateErrorMessage(IdentityResult errorResult)
        {
            // Produces, for example, "Import Validation Failed: first, second" from each error's
            // description in order.
            return $"Import Validation Failed: {string.Join(", ", errorResult.Errors.Select(x=>x.Description).ToArray())}";
        }

        public async Task<ImportAuditReport> Import(ImportExportModel import, ServiceImportConfiguration serviceImportConfiguration)
        {
            if (import == null)
            {
                throw new ArgumentNullException(nameof(import));
            }

            if (serviceImportConfiguration == null)
            {
                throw new ArgumentNullException(nameof(serviceImportConfiguration));
            }

            var currentSystemExport = await exportService.ExportFullSystem();
            var validationResult = await validator.ValidateImport(import, currentSystemExport);
            if (!validationResult.Succeeded)
            {
                throw new ImportValidationFailedException(CreateErrorMessage(validationResult));
            }

            // FilterImport rewrites the lists on the caller's model itself, not on a copy.
            var filteredImport = FilterImport(import, serviceImportConfiguration);

            return await importBatchCreator.BatchCreate(filteredImport, serviceImportConfiguration);
        }

        /// <summary>
        /// Clients are kept only when their ClientId exactly equals a configured ResourceId. Every
        /// other list is then cut to what the kept clients reach, so the order of steps matters:
        /// scopes come from the kept clients, and claim types come from the kept clients and
        /// resources.
        /// </summary>
        private ImportExportModel FilterImport(ImportExportModel import, ServiceImportConfiguration serviceImportConfiguration)
        {
            import.Clients = import.Clients
                                   .Where(client => serviceImportConfiguration.Clients.Any(clientConfig => clientConfig.ResourceId == client.ClientId))
                                   .ToList();

            import.Clients.ForEach(client =>
            {
                // A client with no name takes its ClientId as its name.
                if (string.IsNullOrEmpty(client.ClientName))
                {
                    client.ClientName = client.ClientId;
                }
            });

            // Throws when the configuration matches no client, instead of creating an empty batch.
            if (!import.Clients.Any())
            {
                throw new ImportFailedException("No clients in import match any client id's in import configuration");
            }

            // Identity resources are matched to these scopes by exact, case-sensitive name, while
            // protected resources below match scopes ignoring case.
            var allowedScopes = import.Clients.SelectMany(x => x.AllowedScopes).ToList();

            import.IdentityResources = import.IdentityResources.Where(x => allowedScopes.Contains(x.Name)).ToList();

            var protectedResources = new List<ImportExportProtectedResource>();
            foreach (var exportProtectedResource in import.ProtectedResources)
            {
                foreach (var scope in exportProtectedResource.Scopes)
                {
                    if (allowedScopes.Contains(scope.Name, StringComparer.OrdinalIgnoreCase))
                    {
                        // Without this check, a protected resource with several allowed scopes
                        // would be added once per matching scope.
                        if (!protectedResources.Any(x => x == exportProtectedResource))
                        {
                            protectedResources.Add(exportProtectedResource);
                        }
                    }
                }
            }

            import.ProtectedResources = protectedResources;

            // Claim types are gathered after filtering, so claims used only by dropped clients or
            // resources are removed. Any claim type named by none of the kept items is dropped
            // too.
            var claimTypes = new List<string>();
            claimTypes.AddRange(import.Clients.SelectMany(x => x.Claims.Select(y => y.Key)));
            claimTypes.AddRange(import.IdentityResources.SelectMany(x => x.AllowedClaims));
            claimTypes.AddRange(import.ProtectedResources.SelectMany(x => x.AllowedClaims));
            
            var uniqueClaimTypes = claimTypes.Distinct();

            import.ClaimTypes = import.ClaimTypes.Where(x => uniqueClaimTypes.Contains(x.Name)).ToList();

            return import;
        }
    }
}
