/*
 * Compares an import model with an export of the current system and classifies each imported
 * entity as New, Conflicting or Identical. FilterImport walks clients, claim types, identity
 * resources and protected resources in that order, and every step appends one DTO to a single
 * shared list. Each entity is matched by ClientId or Name, and only the first match in the current
 * system is used. The comparator reports the differences and the mapper builds the DTO. For claim
 * types and resources, the clients that depend on them are attached: current-system clients as
 * Deleted, added only when a match exists, and import clients as New.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Import;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import
{
    public class ImportFilter : IImportFilter
    {
        /// <summary>
        /// Builds a DTO from an imported entity, a state and an optional list of conflicts.
        /// </summary>
        private readonly IImportResourceMapper mapper;
        /// <summary>
        /// Produces the property differences between an existing entity and an imported one; an
        /// empty result is what makes an entity Identical.
        /// </summary>
        private readonly IImportExportObjectPropertyComparator comparator;

        public ImportFilter()
            : this(new ImportResourceMapper(), new ImportExportObjectPropertyComparator())
        {
        }

        /// <summary>
        /// Lets substitute collaborators be injected; a null for either one is rejected at once.
        /// </summary>
        internal ImportFilter(IImportResourceMapper mapper, IImportExportObjectPropertyComparator comparator)
        {
            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            this.comparator = comparator ?? throw new ArgumentNullException(nameof(comparator));
        }

        /// <summary>
        /// Returns exactly one DTO per imported entity. Entities that exist only in the current
        /// system produce no entry. Despite its name, the local list holds DTOs of all four kinds.
        /// </summary>
        public List<ImportResourceDto> FilterImport(ImportExportModel import, ImportExportModel currentSystem)
        {
            if (import == null) throw new ArgumentNullException(nameof(import));
            if (currentSystem == null) throw new ArgumentNullException(nameof(currentSystem));

            var identityResources = new List<ImportResourceDto>();

            foreach (var importClient in import.Clients)
            {
                FilterClient(importClient, currentSystem, identityResources);
            }

            foreach (var importClaimType in import.ClaimTypes)
            {
                FilterClaimType(importClaimType, import, currentSystem, identityResources);
            }

            foreach (var importIdentityResource in import.IdentityResources)
            {
                FilterIdentityResource(importIdentityResource, import, currentSystem, identityResources);
            }

            foreach (var importProtectedResource in import.ProtectedResources)
            {
                FilterProtectedResource(importProtectedResource, import, currentSystem, identityResources);
            }

            return identityResources;
        }

        private void FilterClient(ImportExportClient importClient, ImportExportModel currentSystemExport, List<ImportResourceDto> importResources)
        {
            // Clients are matched on ClientId alone; if the current system has duplicate ids, only
            // the first is compared.
            var existingClient = currentSystemExport.Clients.FirstOrDefault(x => x.ClientId == importClient.ClientId);

            if (existingClient == null)
            {
                importResources.Add(mapper.MapToImportResourceDto(importClient, ImportResourceState.New));
                return;
            }

            // The diff is materialised once, so checking it with Any and passing it to the mapper
            // do not run the comparison again.
            var clientConflicts = comparator.DiffClients(existingClient, importClient).ToList();

            var resourceState = clientConflicts.Any() ? ImportResourceState.Conflicting : ImportResourceState.Identical;

            // The conflict list is passed only when it is non-empty; an Identical client gets null
            // instead of an empty list.
            var importedResource = mapper.MapToImportResourceDto(importClient, resourceState, clientConflicts.Any() ? clientConflicts : null);

            // Records whether the matched existing client had secrets and certificates. A missing
            // ServiceProvider counts as having no certificates. New clients never get these flags
            // set.
            importedResource.ExistingHasSecrets = existingClient.HadSecrets;
            importedResource.ExistingHasCertificates = existingClient.ServiceProvider?.HadCertificates ?? false;

            importResources.Add(importedResource);
        }

        private void FilterClaimType(
            ImportExportClaimType importClaimType,
            ImportExportModel import,
            ImportExportModel currentSystemExport,
            List<ImportResourceDto> importResources)
        {
            ImportResourceDto importedResource;
            // Claim types are matched by Name.
            var existingClaimType = currentSystemExport.ClaimTypes.FirstOrDefault(ct => ct.Name == importClaimType.Name);

            if (existingClaimType == null)
            {
                importedResource = mapper.MapToImportResourceDto(importClaimType, ImportResourceState.New);
            }
            else
            {
                var claimTypeConflicts = comparator.DiffClaimTypes(existingClaimType, importClaimType).ToList();

                importedResource = claimTypeConflicts.Any()
                    ? mapper.MapToImportResourceDto(importClaimType, ImportResourceState.Conflicting, claimTypeConflicts)
                    : mapper.MapToImportResourceDto(importClaimType, ImportResourceState.Identical);

                // Clients from the existing system using this claim type are marked Deleted.
                AddClaimTypeDependants(importedResource, currentSystemExport, DependantState.Deleted);
            }

            // Clients from the import file using this claim type are marked New.
            AddClaimTypeDependants(importedResource, import, DependantState.New);

            // A New claim type carries only New dependants from the import. A matched one carries
            // both Deleted and New dependants, after the Distinct at the end of the second
            // AddClaimTypeDependants call.
            importResources.Add(importedResource);
        }

        private void FilterIdentityResource(
            ImportExportIdentityResource importIdentityResource,
            ImportExportModel import,
            ImportExportModel currentSystemExport,
            List<ImportResourceDto> importResources)
        {
            ImportResourceDto importedResource;
            // Identity resources are matched by Name, and that same name is what clients list in
            // AllowedScopes.
            var existingIdentityResource = currentSystemExport.IdentityResources.FirstOrDefault(ir => ir.Name == importIdentityResource.Name);

            if (existingIdentityResource == null)
            {
                importedResource = mapper.MapToImportResourceDto(importIdentityResource, ImportResourceState.New);
            }
            else
            {
                var identityResourceConflicts = comparator
                    .DiffIdentityResources(existingIdentityResource, importIdentityResource)
                    .ToList();

                importedResource = identityResourceConflicts.Any()
                    ? mapper.MapToImportResourceDto(importIdentityResource, ImportResourceState.Conflicting, identityResourceConflicts)
                    : mapper.MapToImportResourceDto(importIdentityResource, ImportResourceState.Identical);

                // Current-system clients whose AllowedScopes contain the resource name become
                // Deleted dependants and keep their existing Id. A client present in both models
                // can therefore appear twice, once as Deleted and once as New.
                importedResource.DependantClients.AddRange(
                    currentSystemExport.Clients
                        .Where(x => x.AllowedScopes.Contains(importIdentityResource.Name))
                        .Select(existingClient => new ImportDependentClient(existingClient.ClientName, existingClient.ClientId, DependantState.Deleted, existingClient.Id)));
            }

            // Import clients that reference the name become New dependants with no Id, whether or
            // not the resource already exists.
            importedResource.DependantClients.AddRange(
                import.Clients
                    .Where(x => x.AllowedScopes.Contains(importIdentityResource.Name))
                    .Select(newClient => new ImportDependentClient(newClient.ClientName, newClient.ClientId, DependantState.New)));

            importResources.Add(importedResource);
        }

        private void FilterProtectedResource(
            ImportExportProtectedResource importProtectedResource,
            ImportExportModel import,
            ImportExportModel currentSystemExport,
            List<ImportResourceDto> importResources)
        {
            // Protected resources are matched by Name, but dependency is worked out through their
            // scopes rather than through the name.
            var existingProtectedResource = currentSystemExport.ProtectedResources.FirstOrDefault(pr => pr.Name == importProtectedResource.Name);
            ImportResourceDto importedResource;

            if (existingProtectedResource == null)
            {
                importedResource = mapper.MapToImportResourceDto(importProtectedResource, ImportResourceState.New);
            }
            else
            {
                var protectedResourceConflicts = comparator
                    .DiffProtectedResources(existingProtectedResource, importProtectedResource)
                    .ToList();

                importedResource = (protectedResourceConflicts.Any())
                    ? mapper.MapToImportResourceDto(importProtectedResource, ImportResourceState.Conflicting, protectedResourceConflicts)
                    : mapper.MapToImportResourceDto(importProtectedResource, ImportResourceState.Identical);

                // An existing client depends on the resource if any of its AllowedScopes equals
                // the name of any scope of the existing resource. For example, scopes {read,
                // write} and AllowedScopes {write} give a match, while AllowedScopes {admin} do
                // not.
                importedResource.DependantClients.AddRange(
                    currentSystemExport.Clients
                        .Where(existingClient => existingClient.AllowedScopes
                            .Any(allowedScope => existingProtectedResource.Scopes.Select(scope => scope.Name).Contains(allowedScope)))
                        .Select(existingClient => new ImportDependentClient(existingClient.ClientName, existingClient.ClientId, DependantState.Deleted, existingClient.Id)));

                // The existing secret flag is copied only when a match exists; a New protected
                // resource leaves it unset.
                importedResource.ExistingHasSecrets = existingProtectedResource.HadSecrets;
            }

            // The import side checks the imported resource's own scopes, which may differ from
            // those of the existing resource, so the New and Deleted dependant sets can diverge.
            importedResource.DependantClients.AddRange(
                import.Clients
                    .Where(x => x.AllowedScopes.Any(y => importProtectedResource.Scopes.Select(z => z.Name).Contains(y)))
                    .Select(newClient => new ImportDependentClient(newClient.ClientName, newClient.ClientId, DependantState.New)));

            importResources.Add(importedResource);
        }

        /// <summary>
        /// Finds the clients in a single model that depend on a claim type, matched by the DTO's
        /// Identifier. A client depends on it in three ways: through an identity resource whose
        /// AllowedClaims contain it, through a protected resource whose AllowedClaims contain it,
        /// or directly through a client claim keyed by it. For a matched claim type this method
        /// runs twice, so the final Distinct covers the entries from both calls.
        /// </summary>
        private void AddClaimTypeDependants(ImportResourceDto claimType, ImportExportModel importModel, DependantState state)
        {
            foreach (var importIdentityResource in importModel.IdentityResources.Where(x => x.AllowedClaims.Contains(claimType.Identifier)))
            {
                // New dependants carry no Id, while Deleted ones keep the model's client Id. The
                // same choice is repeated in the two blocks below.
                claimType.DependantClients.AddRange(
                    importModel.Clients
                        .Where(x => x.AllowedScopes.Contains(importIdentityResource.Name))
                        .Select(x => state == DependantState.New
                            ? new ImportDependentClient(x.ClientName, x.ClientId, state)
                            : new ImportDependentClient(x.ClientName, x.ClientId, state, x.Id)));
            }

            // Here the client is linked through scope names, as in FilterProtectedResource, and
            // not through the resource name.
            foreach (var importProtectedResource in importModel.ProtectedResources.Where(x => x.AllowedClaims.Contains(claimType.Identifier)))
            {
                claimType.DependantClients.AddRange(
                    importModel.Clients
                        .Where(x => x.AllowedScopes.Any(y => importProtectedResource.Scopes.Select(z => z.Name).Contains(y)))
                        .Select(x => state == DependantState.New
                            ? new ImportDependentClient(x.ClientName, x.ClientId, state)
                            : new ImportDependentClient(x.ClientName, x.ClientId, state, x.Id)));
            }

            // Picks up clients that reference the claim type directly through a Claims entry keyed
            // by the Identifier.
            claimType.DependantClients.AddRange(
                importModel.Clients
                    .Where(x => x.Claims.Any(y => y.Key == claimType.Identifier))
                    .Select(x => state == DependantState.New
                        ? new ImportDependentClient(x.ClientName, x.ClientId, state)
                        : new ImportDependentClient(x.ClientName, x.ClientId, state, x.Id)));

            // A client reached by several paths is added more than once above; Distinct then
            // removes duplicates according to ImportDependentClient's equality, and the list is
            // replaced with a new one.
            claimType.DependantClients = claimType.DependantClients.Distinct().ToList();
        }
    }
}
