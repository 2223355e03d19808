/*
 * Builds the ImportResourceDto for each imported item, with one overload per resource kind that
 * ImportFilter picks by collection. Every overload sets Identifier to the key ImportFilter matched
 * on, a DisplayType label, the given state and the conflicts, which stay null when none are
 * passed.
 */
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Import;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

public class ImportResourceMapper : IImportResourceMapper
{
    /// <summary>
    /// DisplayType is the ClientType value as text, and HadCertificates is false when the client
    /// has no ServiceProvider.
    /// </summary>
    public ImportResourceDto MapToImportResourceDto(ImportExportClient importClient, ImportResourceState state, List<ImportResourceConflicts>? conflicts = null)
    {
        return new ImportResourceDto
        {
            Identifier = importClient.ClientId,
            DisplayName = importClient.ClientName,
            DisplayType = importClient.ClientType.ToString(),
            ResourceState = state,
            ResourceType = ImportResourceType.Client,
            Conflicts = conflicts,
            HadSecrets = importClient.HadSecrets,
            HadCertificates = importClient.ServiceProvider?.HadCertificates ?? false
        };
    }

    /// <summary>
    /// Identifier and DisplayName are both the claim type name, which ImportFilter's dependant
    /// search relies on; ValueType is cast to GalviZaClaimValueType so DisplayType shows that
    /// type's text rather than the raw value.
    /// </summary>
    public ImportResourceDto MapToImportResourceDto(ImportExportClaimType importClaimType, ImportResourceState state, List<ImportResourceConflicts>? conflicts = null)
    {
        return new ImportResourceDto
        {
            Identifier = importClaimType.Name,
            DisplayName = importClaimType.Name,
            DisplayType = ((GalviZaClaimValueType)importClaimType.ValueType).ToString(),
            ResourceState = state,
            ResourceType = ImportResourceType.ClaimType,
            Conflicts = conflicts
        };
    }
    
    /// <summary>
    /// Identity resources get a fixed DisplayType label and never set HadSecrets, so that flag
    /// keeps its default.
    /// </summary>
    public ImportResourceDto MapToImportResourceDto(ImportExportIdentityResource importIdentityResource, ImportResourceState state, List<ImportResourceConflicts>? conflicts = null)
    {
        return new ImportResourceDto
        {
            Identifier = importIdentityResource.Name,
            DisplayName = importIdentityResource.DisplayName,
            DisplayType = "Identity",
            ResourceState = state,
            ResourceType = ImportResourceType.IdentityResource,
            Conflicts = conflicts
        };
    }
    
    /// <summary>
    /// Unlike the identity overload, this one copies HadSecrets from the imported protected
    /// resource.
    /// </summary>
    public ImportResourceDto MapToImportResourceDto(ImportExportProtectedResource importProtectedResource, ImportResourceState state, List<ImportResourceConflicts>? conflicts = null)
    {
        return new ImportResourceDto
        {
            Identifier = importProtectedResource.Name,
            DisplayName = importProtectedResource.DisplayName,
            DisplayType = "Protected",
            ResourceState = state,
            ResourceType = ImportResourceType.ProtectedResource,
            Conflicts = conflicts,
            HadSecrets = importProtectedResource.HadSecrets
        };
    }
}
