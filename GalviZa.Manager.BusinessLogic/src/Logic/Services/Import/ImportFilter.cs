/*
 * Compares an incoming import model against an export of the current system and builds one
 * ImportResourceDto per imported item. Each item is New when no item with the same key exists. It
 * is Conflicted when the comparator reports differences, and Duplicate otherwise. FilterImport
 * handles clients, claim types, identity resources and protected resources in that order,
 * appending to one shared list, so the result keeps that grouping. Claim types, identity resources
 * and protected resources also list dependent clients from both models, tagged Existing or
 * Importing. Building the DTOs and diffing properties are left to the injected mapper and
 * comparator.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Import;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

public class ImportFilter: IImportFilter
{
    private readonly IImportResourceMapper mapper;
    private readonly IImportExportObjectPropertyComparator comparator;
    
    /// <summary>
    /// Default wiring uses the concrete mapper and comparator; the internal overload accepts other
    /// implementations.
    /// </summary>
    public ImportFilter() : this(new ImportResourceMapper(), new ImportExportObjectPropertyComparator())
    {
        
    }
    
    internal ImportFilter(IImportResourceMapper mapper, IImportExportObjectPropertyComparator comparator)
    {
        // Both collaborators are required, so a null argument fails at construction rather than on
        // the first FilterImport call.
        this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        this.comparator = comparator ?? throw new ArgumentNullException(nameof(comparator));
    }
    
    /// <summary>
    /// Both models are only read; the returned list is created fresh on each call, and an import
    /// whose collections are all empty yields an empty list.
    /// </summary>
    public List<ImportResourceDto> FilterImport(ImportExportModel import, ImportExportModel currentSystem)
    {
        if (import == null)
        {
            throw new ArgumentNullException(nameof(import));
        }

        if (currentSystem == null)
        {
            throw new ArgumentNullException(nameof(currentSystem));
        }

        var filteredImport = new List<ImportResourceDto>();

        foreach (var importClient in import.Clients)
        {
            FilterClient(importClient, currentSystem, filteredImport);
        }

        foreach (var importClaimType in import.ClaimTypes)
        {
            FilterClaimType(importClaimType, import, currentSystem, filteredImport);
        }

        foreach (var importIdentityResource in import.IdentityResources)
        {
            FilterIdentityResource(importIdentityResource, import, currentSystem, filteredImport);
        }

        foreach (var importProtectedResource in import.ProtectedResources)
        {
            FilterProtectedResource(importProtectedResource, import, currentSystem, filteredImport);
        }
        
        return filteredImport;
    }

    private void FilterClient(ImportExportClient importClient, ImportExportModel currentSystemExport, List<ImportResourceDto> importResources)
    {
        // Clients are matched on ClientId; if the current system holds several with the same id,
        // only the first one is compared.
        var client = currentSystemExport.Clients.FirstOrDefault(x => x.ClientId == importClient.ClientId);
        if (client == null)
        {
            // A new client has no existing counterpart, so it returns early without dependants or
            // existing-secret flags.
            importResources.Add(mapper.MapToImportResourceDto(importClient, ImportResourceState.New));
            return;
        }

        // ToList runs the diff once, so Any and the mapper see the same conflicts.
        var conflicts = comparator.DiffClients(client, importClient).ToList();
        
        // An empty diff means the imported client matches the existing one on every compared
        // property, which is reported as Duplicate.
        var importResourceDto = conflicts.Any()
            ? mapper.MapToImportResourceDto(importClient, ImportResourceState.Conflicted, conflicts)
            : mapper.MapToImportResourceDto(importClient, ImportResourceState.Duplicate);

        // These flags describe the existing client, while the mapper sets HadSecrets and
        // HadCertificates from the imported one; a missing ServiceProvider counts as no
        // certificates.
        importResourceDto.ExistingHasSecrets = client.HadSecrets;
        importResourceDto.ExistingHasCertificates = client.ServiceProvider?.HadCertificates ?? false;
        
        importResources.Add(importResourceDto);
    }

    private void FilterClaimType(ImportExportClaimType importClaimType, ImportExportModel import, ImportExportModel currentSystemExport, List<ImportResourceDto> importResources)
    {
        // Claim types are matched by Name, which the mapper also stores as the DTO Identifier that
        // AddClaimTypeDependants searches for.
        var claimType = currentSystemExport.ClaimTypes.FirstOrDefault(ct => ct.Name == importClaimType.Name);
        if (claimType == null)
        {
            var importResourceDto = mapper.MapToImportResourceDto(importClaimType, ImportResourceState.New);
            
            // For a claim type the system does not yet have, only clients in the import are
            // searched.
            AddClaimTypeDependants(importResourceDto, import, DependantState.Importing);
            importResources.Add(importResourceDto);
        }
        else
        {
            var conflicts = comparator.DiffClaimTypes(claimType, importClaimType).ToList();
            
            var importResourceDto = conflicts.Any()
                ? mapper.MapToImportResourceDto(importClaimType, ImportResourceState.Conflicted, conflicts)
                : mapper.MapToImportResourceDto(importClaimType, ImportResourceState.Duplicate);
            
            // Existing dependants are added first, then importing ones; each call ends with
            // Distinct, so entries repeated across both calls collapse wherever
            // ImportDependentClient equality treats them as equal.
            AddClaimTypeDependants(importResourceDto, currentSystemExport, DependantState.Existing);
            AddClaimTypeDependants(importResourceDto, import, DependantState.Importing);
            
            importResources.Add(importResourceDto);
        }
    }

    private void FilterIdentityResource(ImportExportIdentityResource importIdentityResource, ImportExportModel import, ImportExportModel currentSystemExport, List<ImportResourceDto> importResources)
    {
        // Identity resources match by Name, and a client depends on one when its AllowedScopes
        // contains that name directly.
        var identityResource = currentSystemExport.IdentityResources.FirstOrDefault(ir => ir.Name == importIdentityResource.Name);
        ImportResourceDto importResourceDto;
        if (identityResource == null)
        {
            importResourceDto = mapper.MapToImportResourceDto(importIdentityResource, ImportResourceState.New);
        }
        else
        {
            var conflicts = comparator.DiffIdentityResources(identityResource, importIdentityResource).ToList();
            importResourceDto = conflicts.Any()
                ? mapper.MapToImportResourceDto(importIdentityResource, ImportResourceState.Conflicted, conflicts)
                : mapper.MapToImportResourceDto(importIdentityResource, ImportResourceState.Duplicate);

            // Check if there are any clients that specify this identity resource in their allowed scopes. 
            importResourceDto.DependantClients.AddRange(currentSystemExport.Clients
                .Where(x => x.AllowedScopes.Contains(importIdentityResource.Name))
                .Select<ImportExportClient, ImportDependentClient>(existingClient => new ImportDependentClient(existingClient.ClientName, existingClient.ClientId, DependantState.Existing, existingClient.Id)));
        }
            
        // Importing clients are searched in both branches, so a new identity resource still
        // reports the imported clients that request it.
        importResourceDto.DependantClients.AddRange(import.Clients
            .Where(x => x.AllowedScopes.Contains(importIdentityResource.Name))
            .Select<ImportExportClient, ImportDependentClient>(newClient => new ImportDependentClient(newClient.ClientName, newClient.ClientId, DependantState.Importing)));
    
        importResources.Add(importResourceDto);
    }

    private void FilterProtectedResource(ImportExportProtectedResource importProtectedResource, ImportExportModel import, ImportExportModel currentSystemExport, List<ImportResourceDto> importResources)
    {
        // A client depends on a protected resource when any of its allowed scopes equals any scope
        // name of the resource; for example, scopes a and b with a client allowing b and c match
        // through b.
        var protectedResource = currentSystemExport.ProtectedResources.FirstOrDefault(pr => pr.Name == importProtectedResource.Name);
        ImportResourceDto importResourceDto;
        if (protectedResource == null)
        {
            importResourceDto = mapper.MapToImportResourceDto(importProtectedResource, ImportResourceState.New);
        }
        else
        {
            var conflicts = comparator.DiffProtectedResources(protectedResource, importProtectedResource).ToList();
            importResourceDto = conflicts.Any()
                ? mapper.MapToImportResourceDto(importProtectedResource, ImportResourceState.Conflicted, conflicts)
                : mapper.MapToImportResourceDto(importProtectedResource, ImportResourceState.Duplicate);
            
            // Check if there are any clients that specify a scope of this protected resource in their allowed scopes
            importResourceDto.DependantClients.AddRange(currentSystemExport.Clients
                .Where(existingClient => existingClient.AllowedScopes.Any(allowedScope => protectedResource.Scopes.Select(scope => scope.Name).Contains(allowedScope)))
                .Select<ImportExportClient, ImportDependentClient>(existingClient => new ImportDependentClient(existingClient.ClientName, existingClient.ClientId, DependantState.Existing, existingClient.Id)));

            // Set only when a matching resource exists; for a new resource ExistingHasSecrets
            // keeps its default.
            importResourceDto.ExistingHasSecrets = protectedResource.HadSecrets;
        }
            
        // Importing dependants use the imported resource's scopes, while existing ones above use
        // the current resource's scopes, so a scope renamed in the import changes which clients
        // appear in each group.
        importResourceDto.DependantClients.AddRange(import.Clients
            .Where(x => x.AllowedScopes.Any(y => importProtectedResource.Scopes.Select(z => z.Name).Contains(y)))
            .Select<ImportExportClient, ImportDependentClient>(newClient => new ImportDependentClient(newClient.ClientName, newClient.ClientId, DependantState.Importing)));
    
        importResources.Add(importResourceDto);
    }

    /// <summary>
    /// Collects clients within one model that depend on the claim type in three ways: through an
    /// identity resource listing it in AllowedClaims and reached by the client's scopes, through a
    /// protected resource doing the same, or through a client claim whose Key equals it. Existing
    /// entries carry the client's Id; importing ones do not.
    /// </summary>
    private static void AddClaimTypeDependants(ImportResourceDto claimType, ImportExportModel importModel, DependantState state)
    {
        foreach (var importIdentityResource in importModel.IdentityResources.Where(x =>
                     x.AllowedClaims.Contains(claimType.Identifier)))
        {
            claimType.DependantClients.AddRange(importModel.Clients
                .Where(x => x.AllowedScopes.Contains(importIdentityResource.Name))
                .Select<ImportExportClient, ImportDependentClient>(x => state == DependantState.Existing
                    ? new ImportDependentClient(x.ClientName, x.ClientId, state, x.Id)
                    : new ImportDependentClient(x.ClientName, x.ClientId, state)));
        }

        // Protected resources use the same any-scope-name match as FilterProtectedResource.
        foreach (var importProtectedResource in importModel.ProtectedResources.Where(x =>
                     x.AllowedClaims.Contains(claimType.Identifier)))
        {
            claimType.DependantClients.AddRange(importModel.Clients
                .Where(x => x.AllowedScopes.Any(y => importProtectedResource.Scopes.Select(z => z.Name).Contains(y)))
                .Select<ImportExportClient, ImportDependentClient>(x => state == DependantState.Existing
                    ? new ImportDependentClient(x.ClientName, x.ClientId, state, x.Id)
                    : new ImportDependentClient(x.ClientName, x.ClientId, state)));
        }
        
        claimType.DependantClients.AddRange(importModel.Clients
            .Where(x => x.Claims.Any(y => y.Key == claimType.Identifier))
            .Select<ImportExportClient, ImportDependentClient>(x => state == DependantState.Existing
                ? new ImportDependentClient(x.ClientName, x.ClientId, state, x.Id)
                : new ImportDependentClient(x.ClientName, x.ClientId, state)));

        // The list is replaced by a deduplicated copy, because a client reachable through several
        // of the paths above would otherwise be added once per path.
        claimType.DependantClients = claimType.DependantClients.Distinct().ToList();
    }
}
