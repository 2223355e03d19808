/*
 * Turns each kind of imported item (clients, claim types, identity resources and protected
 * resources) into the same ImportResourceDto row, so callers can list mixed resources with a
 * shared identifier, display name, type label, state and conflict list. Each overload copies the
 * caller's state and conflicts unchanged, and conflicts stays null when omitted.
 */
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Import;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import
{
    public class ImportResourceMapper : IImportResourceMapper
    {
        /// <summary>
        /// Clients are identified by ClientId. HadCertificates is read from the service provider
        /// and becomes false when ServiceProvider is null, so a client without a service provider
        /// still maps.
        /// </summary>
        public ImportResourceDto MapToImportResourceDto(ImportExportClient importClient, ImportResourceState state, List<ImportResourceConflicts> conflicts = null)
        {
            return new ImportResourceDto
            {
                Identifier = importClient.ClientId,
                DisplayName = importClient.ClientName,
                DisplayType = importClient.ClientType.ToString(),
                ResourceState = state,
                ResourceType = ImportResourceType.Client,
                Conflicts = conflicts,
                HadSecrets  = importClient.HadSecrets,
                HadCertificates = (importClient.ServiceProvider?.HadCertificates ?? false)
            };
        }

        /// <summary>
        /// Claim types use Name for both the identifier and the display name. The numeric ValueType
        /// is cast to GalviZaClaimValueType only to get a label, and a value with no matching enum
        /// member prints as its number.
        /// </summary>
        public ImportResourceDto MapToImportResourceDto(ImportExportClaimType importClaimType, ImportResourceState state, List<ImportResourceConflicts> conflicts = null)
        {
            return new ImportResourceDto
            {
                Identifier = importClaimType.Name,
                DisplayName = importClaimType.Name,
                DisplayType = ((GalviZaClaimValueType)importClaimType.ValueType).ToString(),
                ResourceState = state,
                ResourceType = ImportResourceType.ClaimType,
                Conflicts = conflicts,
            };
        }

        public ImportResourceDto MapToImportResourceDto(ImportExportIdentityResource importIdentityResource, ImportResourceState state, List<ImportResourceConflicts> conflicts = null)
        {
            return new ImportResourceDto
            {
                Identifier = importIdentityResource.Name,
                DisplayName = importIdentityResource.DisplayName,
                DisplayType = "Identity",
                ResourceState = state,
                ResourceType = ImportResourceType.IdentityResource,
                Conflicts = conflicts,
            };
        }

        /// <summary>
        /// Protected resources carry HadSecrets but, unlike clients, set no certificate flag, so
        /// HadCertificates is left unset.
        /// </summary>
        public ImportResourceDto MapToImportResourceDto(ImportExportProtectedResource importProtectedResource, ImportResourceState state, List<ImportResourceConflicts> conflicts = null)
        {
            return new ImportResourceDto
            {
                Identifier = importProtectedResource.Name,
                DisplayName = importProtectedResource.DisplayName,
                DisplayType = "Protected",
                ResourceState = state,
                ResourceType = ImportResourceType.ProtectedResource,
                Conflicts = conflicts,
                HadSecrets = importProtectedResource.HadSecrets,
            };
        }
    }
}
