/*
 * Turns the property differences between an existing and an imported configuration object into
 * named ImportResourceConflicts groups. Each public Diff method first asks the injected comparator
 * for a flat list of differences. It then removes the entries that hold whole collections (claims,
 * properties, scopes, relying party, service provider) and replaces them with finer groups: one
 * entry per key, one group per scope name or one entry per SAML endpoint index. The flat
 * differences that remain go into one group named after the resource kind, and that group is added
 * only when it is non-empty. The comparator is the only shared state and is set once at
 * construction.
 */
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import
{
    /// <summary>
    /// Class to find conflicts between imported configuration and existing configuration.
    /// </summary>
    public class ImportExportObjectPropertyComparator : IImportExportObjectPropertyComparator
    {
        /// <summary>
        /// Supplies the flat per-property differences every method starts from; it is never null
        /// after construction.
        /// </summary>
        private readonly IObjectPropertyComparator comparator;

        /// <summary>
        /// Constructor using the default reflection-based comparator.
        /// </summary>
        public ImportExportObjectPropertyComparator() : this(new ReflectionObjectPropertyComparator())
        {
        }

        /// <summary>
        /// Rejects a null comparator here, so the failure happens at construction instead of at the
        /// first diff.
        /// </summary>
        internal ImportExportObjectPropertyComparator(IObjectPropertyComparator comparator)
        {
            this.comparator = comparator ?? throw new ArgumentNullException(nameof(comparator));
        }

        /// <summary>
        /// Groups are appended in a fixed order: claims, properties, relying-party groups,
        /// service-provider groups, then the remaining client-level differences last. Both
        /// arguments must be non-null, because HadSecrets is read on each.
        /// </summary>
        public IEnumerable<ImportResourceConflicts> DiffClients(ImportExportClient previous, ImportExportClient next)
        {
            var conflicts = this.comparator.Diff(previous, next).ToList();
            var importResourceConflicts = new List<ImportResourceConflicts>();

            // XOR: a Secrets entry is added only when exactly one side had secrets, for example
            // false then true; true and true adds nothing.
            if (previous.HadSecrets ^ next.HadSecrets)
            {
                conflicts.Add(new PropertyDifference(ImportResourceConflictConstants.Secrets, previous.HadSecrets, next.HadSecrets));
            }

            // The comparator's Claims entry carries both whole collections; it is taken out of the
            // flat list so the client group no longer shows it, and is re-expanded per key.
            var claimsConflict = conflicts.FirstOrDefault(client => client.PropertyName == ImportResourceConflictConstants.Claims);
            if (claimsConflict != null)
            {
                conflicts = conflicts.Where(conflict => conflict.PropertyName != ImportResourceConflictConstants.Claims).ToList();
                // Throws InvalidCastException if either side is not a key-value sequence. The
                // group is added even when the per-key comparison returns an empty list.
                var mappedConflicts = this.MapClientClaimsAndProperties(ImportResourceConflictConstants.Claims, claimsConflict);
                importResourceConflicts.Add(mappedConflicts);
            }

            var propertiesConflict = conflicts.FirstOrDefault(client => client.PropertyName == ImportResourceConflictConstants.Properties);
            if (propertiesConflict != null)
            {
                conflicts = conflicts.Where(conflict => conflict.PropertyName != ImportResourceConflictConstants.Properties).ToList();
                var mappedConflicts = this.MapClientClaimsAndProperties(ImportResourceConflictConstants.Properties, propertiesConflict);
                importResourceConflicts.Add(mappedConflicts);
            }

            // The breakdown runs only when both sides have a relying party. If only one side has
            // one, the difference stays in the client group as a whole.
            if (previous.RelyingParty != null && next.RelyingParty != null)
            {
                // The flat relying-party entry is dropped before the breakdown. The breakdown runs
                // whenever both sides exist, even if the comparator reported no relying-party
                // difference, but its sub-groups are added only when non-empty.
                conflicts = conflicts.Where(conflict => conflict.PropertyName != ImportResourceConflictConstants.RelyingParty).ToList();
                var rpConflicts = this.MapWsFedClaimMappingsAndFields(
                    previous.RelyingParty,
                    next.RelyingParty,
                    ImportResourceConflictConstants.RelyingParty);
                importResourceConflicts.AddRange(rpConflicts);
            }

            // Same rule as the relying party: the SAML breakdown runs only when both clients
            // have a service provider.
            if (previous.ServiceProvider != null && next.ServiceProvider != null)
            {
                conflicts = conflicts.Where(conflict => conflict.PropertyName != ImportResourceConflictConstants.ServiceProvider).ToList();
                var spConflicts = this.MapSamlClaimMappingsAndFields(
                    previous.ServiceProvider,
                    next.ServiceProvider,
                    ImportResourceConflictConstants.ServiceProvider);
                importResourceConflicts.AddRange(spConflicts);
            }

            // Only what is left after the extractions and the secrets check lands in the client
            // group.
            if (conflicts.Any())
            {
                var importResourceConflict = new ImportResourceConflicts
                {
                    Identifier = ImportResourceConflictConstants.Client,
                    Conflicts = conflicts
                };

                importResourceConflicts.Add(importResourceConflict);
            }

            return importResourceConflicts;
        }

        /// <summary>
        /// Claim types get no breakdown: the whole flat list becomes one group, or the result is
        /// empty.
        /// </summary>
        public IEnumerable<ImportResourceConflicts> DiffClaimTypes(ImportExportClaimType previous, ImportExportClaimType next)
        {
            var conflicts = this.comparator.Diff(previous, next).ToList();
            return BuildImportResourceConflicts(ImportResourceConflictConstants.ClaimTypes, conflicts);
        }

        public IEnumerable<ImportResourceConflicts> DiffIdentityResources(ImportExportIdentityResource previous, ImportExportIdentityResource next)
        {
            var conflicts = this.comparator.Diff(previous, next).ToList();
            return BuildImportResourceConflicts(ImportResourceConflictConstants.IdentityResources, conflicts);
        }

        /// <summary>
        /// Yields zero or one group: an empty diff list gives an empty result, never a group with
        /// no conflicts.
        /// </summary>
        private static IEnumerable<ImportResourceConflicts> BuildImportResourceConflicts(string identifier, List<PropertyDifference> diffs)
        {
            var importResourceConflicts = new List<ImportResourceConflicts>();
            if (diffs.Any())
            {
                importResourceConflicts.Add(new ImportResourceConflicts
                {
                    Identifier = identifier,
                    Conflicts = diffs
                });
            }

            return importResourceConflicts;
        }

        public IEnumerable<ImportResourceConflicts> DiffProtectedResources(ImportExportProtectedResource previous, ImportExportProtectedResource next)
        {
            var conflicts = this.comparator.Diff(previous, next).ToList();
            var importResourceConflicts = new List<ImportResourceConflicts>();

            // Scopes are handled before the secrets check, so the Secrets entry is added after the
            // scope name summary in the flat list.
            var scopeConflicts = conflicts.FirstOrDefault(protectedResource => protectedResource.PropertyName == ImportResourceConflictConstants.Scopes);
            if (scopeConflicts != null)
            {
                conflicts = conflicts.Where(conflict => conflict.PropertyName != ImportResourceConflictConstants.Scopes).ToList();
                // The already-filtered list is passed in so that MapScopeDiffs can append a
                // name-summary Scopes entry to it; filtering after this call would remove that
                // entry again.
                var mappedScopes = this.MapScopeDiffs(scopeConflicts, conflicts);
                importResourceConflicts.AddRange(mappedScopes);
            }

            if (previous.HadSecrets ^ next.HadSecrets)
            {
                conflicts.Add(new PropertyDifference(ImportResourceConflictConstants.Secrets, previous.HadSecrets, next.HadSecrets));
            }

            if (conflicts.Any())
            {
                importResourceConflicts.Add(new ImportResourceConflicts
                {
                    Identifier = ImportResourceConflictConstants.ProtectedResources,
                    Conflicts = conflicts
                });
            }

            return importResourceConflicts;
        }

        /// <summary>
        /// Both sides must be List&lt;ImportExportScope&gt;: any other type throws
        /// InvalidCastException at the cast, and a null list throws when Select runs. This method
        /// appends to diffs as a side effect and returns one group per scope name that appears on
        /// both sides.
        /// </summary>
        private List<ImportResourceConflicts> MapScopeDiffs(PropertyDifference scopeConflicts, List<PropertyDifference> diffs)
        {
            var newScopeConflicts = (List<ImportExportScope>)scopeConflicts.New;
            var previousScopeConflicts = (List<ImportExportScope>)scopeConflicts.Previous;

            // The names are joined in list order, so previous "read, write" against new "write,
            // read" counts as a change even though the set of names is the same.
            var newScopeConflictsAsString = string.Join(", ", newScopeConflicts.Select(importExportScope => importExportScope.Name));
            var previousScopeConflictsAsString = string.Join(", ", previousScopeConflicts.Select(importExportScope => importExportScope.Name));

            if (newScopeConflictsAsString != previousScopeConflictsAsString)
            {
                diffs.Add(new PropertyDifference(
                    ImportResourceConflictConstants.Scopes,
                    previousScopeConflictsAsString,
                    newScopeConflictsAsString));
            }

            var toReturn = new List<ImportResourceConflicts>();
            // Only scopes named on both sides get their own group with per-field differences. That
            // group is added even when its list is empty. A scope that appears on only one side
            // shows up only in the name summary above.
            foreach (var importExportScope in newScopeConflicts.Where(scope => previousScopeConflicts.Any(y => y.Name == scope.Name)))
            {
                // With duplicate names, each occurrence finds the first match on both sides, so
                // the same pair is compared again.
                var first = previousScopeConflicts.FirstOrDefault(scope => scope.Name == importExportScope.Name);
                var second = newScopeConflicts.FirstOrDefault(scope => scope.Name == importExportScope.Name);
                var conflicts = this.comparator.Diff(first, second).ToList();

                toReturn.Add(new ImportResourceConflicts
                {
                    Conflicts = conflicts,
                    Identifier = first.Name
                });
            }

            return toReturn;
        }

        private ImportResourceConflicts MapClientClaimsAndProperties(string identifier, PropertyDifference claimConflicts)
        {
            // An "as" cast yields null for a wrong type, and that null is turned into an
            // InvalidCastException, as is a collection that is itself null.
            var previousClaims = claimConflicts.Previous as IEnumerable<KeyValuePair<string, string>>;
            var newClaims = claimConflicts.New as IEnumerable<KeyValuePair<string, string>>;

            if (previousClaims == null || newClaims == null)
            {
                throw new InvalidCastException();
            }

            var mappedKeyValuePairDiffs = this.MapClientKeyValuePairDiffs(previousClaims, newClaims);

            return new ImportResourceConflicts
            {
                Identifier = identifier,
                Conflicts = mappedKeyValuePairDiffs
            };
        }

        /// <summary>
        /// Returns up to two groups in this order: the relying party's own fields under
        /// conflictIdentifier, then its claim mappings compared key by key.
        /// </summary>
        private List<ImportResourceConflicts> MapWsFedClaimMappingsAndFields(
            ImportExportRelyingParty previousRelyingParty,
            ImportExportRelyingParty nextRelyingParty,
            string conflictIdentifier)
        {
            var importResourceConflicts = new List<ImportResourceConflicts>();
            var relyingPartyConflicts = new ImportResourceConflicts
            {
                Identifier = conflictIdentifier,
                Conflicts = new List<PropertyDifference>()
            };

            var fieldConflicts = this.comparator.Diff(previousRelyingParty, nextRelyingParty).ToList();
            // ClaimMappings is compared key by key below, so its whole-collection entry is dropped
            // here to avoid reporting it twice.
            fieldConflicts.RemoveAll(diff => diff.PropertyName == "ClaimMappings");
            if (fieldConflicts.Any())
            {
                relyingPartyConflicts.Conflicts.AddRange(fieldConflicts);
                importResourceConflicts.Add(relyingPartyConflicts);
            }

            var claimMappingConflicts = new ImportResourceConflicts
            {
                Identifier = ImportResourceConflictConstants.ClaimMappings,
                Conflicts = new List<PropertyDifference>()
            };

            claimMappingConflicts.Conflicts = this.MapClientKeyValuePairDiffs(previousRelyingParty.ClaimMappings, nextRelyingParty.ClaimMappings);

            if (claimMappingConflicts.Conflicts.Any())
            {
                importResourceConflicts.Add(claimMappingConflicts);
            }

            return importResourceConflicts;
        }

        /// <summary>
        /// Groups come in this order: assertion consumer, single logout and artifact resolution
        /// endpoints (each named after its property), then claim mappings, then the remaining
        /// service-provider fields. Every endpoint collection must be non-null.
        /// </summary>
        private List<ImportResourceConflicts> MapSamlClaimMappingsAndFields(
            ImportExportServiceProvider previousServiceProvider,
            ImportExportServiceProvider nextServiceProvider,
            string conflictIdentifier)
        {
            var importResourceConflicts = new List<ImportResourceConflicts>();
            var serviceProviderConflicts = new ImportResourceConflicts
            {
                Identifier = conflictIdentifier,
                Conflicts = new List<PropertyDifference>()
            };

            // Skipped when both sides are empty, since there is nothing to pair.
            if (previousServiceProvider.AssertionConsumerServices.Any() || nextServiceProvider.AssertionConsumerServices.Any())
            {
                var samlConflicts = this.EndpointAsPropertyDifferences(
                    nameof(ImportExportServiceProvider.AssertionConsumerServices),
                    previousServiceProvider.AssertionConsumerServices,
                    nextServiceProvider.AssertionConsumerServices);

                if (samlConflicts.Conflicts.Count > 0)
                {
                    importResourceConflicts.Add(samlConflicts);
                }
            }

            if (previousServiceProvider.SingleLogoutServices.Any() || nextServiceProvider.SingleLogoutServices.Any())
            {
                var samlConflicts = this.EndpointAsPropertyDifferences(
                    nameof(ImportExportServiceProvider.SingleLogoutServices),
                    previousServiceProvider.SingleLogoutServices,
                    nextServiceProvider.SingleLogoutServices);

                if (samlConflicts.Conflicts.Count > 0)
                {
                    importResourceConflicts.Add(samlConflicts);
                }
            }

            if (previousServiceProvider.ArtifactResolutionServices.Any() || nextServiceProvider.ArtifactResolutionServices.Any())
            {
                var samlConflicts = this.EndpointAsPropertyDifferences(
                    nameof(ImportExportServiceProvider.ArtifactResolutionServices),
                    previousServiceProvider.ArtifactResolutionServices,
                    nextServiceProvider.ArtifactResolutionServices);

                if (samlConflicts.Conflicts.Count > 0)
                {
                    importResourceConflicts.Add(samlConflicts);
                }
            }

            var claimMappingConflicts = this.MapClientKeyValuePairDiffs(previousServiceProvider.ClaimMappings, nextServiceProvider.ClaimMappings);
            if (claimMappingConflicts.Any())
            {
                var claimMapConflicts = new ImportResourceConflicts
                {
                    Identifier = ImportResourceConflictConstants.ClaimMappings,
                    Conflicts = claimMappingConflicts
                };

                importResourceConflicts.Add(claimMapConflicts);
            }

            var fieldConflicts = this.comparator.Diff(previousServiceProvider, nextServiceProvider).ToList();
            // Removes the collection entries already broken down above; everything else stays in
            // the service-provider group.
            fieldConflicts.RemoveAll(
                diff => diff.PropertyName == nameof(ImportExportServiceProvider.AssertionConsumerServices) ||
                        diff.PropertyName == nameof(ImportExportServiceProvider.ArtifactResolutionServices) ||
                        diff.PropertyName == nameof(ImportExportServiceProvider.SingleLogoutServices) ||
                        diff.PropertyName == "ClaimMappings");

            if (fieldConflicts.Any())
            {
                serviceProviderConflicts.Conflicts.AddRange(fieldConflicts);
                importResourceConflicts.Add(serviceProviderConflicts);
            }

            return importResourceConflicts;
        }

        /// <summary>
        /// Pairs endpoints by Index and compares them with Equals. Example: previous indexes {0, 1}
        /// and next {1, 2} give 0 as removed (previous, null), 1 as an entry only if the two
        /// differ, and 2 as added (null, next).
        /// </summary>
        private ImportResourceConflicts EndpointAsPropertyDifferences(
            string identifier,
            IEnumerable<ImportExportSamlService> previousServices,
            IEnumerable<ImportExportSamlService> nextServices)
        {
            var serviceConflicts = new ImportResourceConflicts
            {
                Identifier = identifier,
                Conflicts = new List<PropertyDifference>()
            };

            var orderedPreviousServices = previousServices
                .OrderBy(prevEndpoint => prevEndpoint.Index)
                .ToList();

            var mutableNextServices = nextServices
                .OrderBy(nextEndpoint => nextEndpoint.Index)
                .ToList();

            foreach (var previousService in orderedPreviousServices)
            {
                // A duplicate index on the previous side pairs with the next unmatched next-side
                // endpoint of that index, because matched ones are removed below.
                var nextService = mutableNextServices.FirstOrDefault(nextService => nextService.Index == previousService.Index);
                if (nextService != null)
                {
                    if (!nextService.Equals(previousService))
                    {
                        serviceConflicts.Conflicts.Add(new PropertyDifference(ImportResourceConflictConstants.Endpoint, previousService, nextService));
                    }

                    // Removing the match means the final loop sees only unmatched endpoints, and
                    // duplicate indexes pair one to one.
                    mutableNextServices.Remove(nextService);
                }

                if (nextService == null)
                {
                    serviceConflicts.Conflicts.Add(new PropertyDifference(ImportResourceConflictConstants.Endpoint, previousService, null));
                }
            }

            // Any endpoint left here had no previous endpoint at the same index, so it is reported
            // as added.
            foreach (var remainingEndpoint in mutableNextServices)
            {
                serviceConflicts.Conflicts.Add(new PropertyDifference(ImportResourceConflictConstants.Endpoint, null, remainingEndpoint));
            }

            return serviceConflicts;
        }

        /// <summary>
        /// Compares by key, using case-sensitive string equality, and names each entry after the
        /// key. Example: previous {a:1, b:2} and new {a:1, b:3, c:4} give b (2 to 3) and c (null to
        /// 4); a is unchanged and gives nothing. Changed entries come first, then removed ones,
        /// then added ones. Both arguments must be non-null.
        /// </summary>
        private List<PropertyDifference> MapClientKeyValuePairDiffs(IEnumerable<KeyValuePair<string, string>> previousPairs, IEnumerable<KeyValuePair<string, string>> newPairs)
        {
            var diffs = new List<PropertyDifference>();
            var newKeyValuePairs = newPairs.ToList();
            var previousKeyValuePairs = previousPairs.ToList();

            // ToList takes a snapshot of the matches first, so newKeyValuePairs can be modified
            // inside the loop.
            foreach (var newKeyValuePair in newKeyValuePairs.Where(scope => previousKeyValuePairs.Any(y => y.Key == scope.Key)).ToList())
            {
                var previousKeyValuePair = previousKeyValuePairs.FirstOrDefault(kvp => kvp.Key == newKeyValuePair.Key);
                if (newKeyValuePair.Value != previousKeyValuePair.Value)
                {
                    diffs.Add(new PropertyDifference(
                        newKeyValuePair.Key,
                        previousKeyValuePair.Value,
                        newKeyValuePair.Value));
                }

                // Removing each matched pair from both lists leaves only keys that exist on one
                // side for the two loops below.
                newKeyValuePairs.Remove(newKeyValuePair);
                previousKeyValuePairs.Remove(previousKeyValuePair);
            }

            foreach (var previousKeyValuePair in previousKeyValuePairs)
            {
                diffs.Add(new PropertyDifference(previousKeyValuePair.Key, previousKeyValuePair.Value, null));
            }

            foreach (var newKeyValuePair in newKeyValuePairs)
            {
                diffs.Add(new PropertyDifference(newKeyValuePair.Key, null, newKeyValuePair.Value));
            }

            return diffs;
        }
    }
}
