/*
 * Turns two versions of an imported or exported resource (client, claim type, identity resource or
 * protected resource) into named groups of property conflicts. The injected comparator produces a
 * flat list of PropertyDifference entries for each object. The Diff methods then pull out the
 * entries whose values are collections or nested objects (claims, properties, scopes, relying
 * party, SAML service provider) and re-diff them item by item into their own groups. The remaining
 * entries stay together in one group named for the resource type. Whether secrets were present is
 * compared separately, through the HadSecrets flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

public class ImportExportObjectPropertyComparator : IImportExportObjectPropertyComparator
{
    /// <summary>
    /// Produces the flat list of differences for every object compared here, including nested
    /// relying parties, service providers and individual scopes.
    /// </summary>
    private readonly IObjectPropertyComparator comparator;

    /// <summary>
    /// Uses the reflection-based comparator by default; the internal overload lets another
    /// comparator be supplied and rejects null.
    /// </summary>
    public ImportExportObjectPropertyComparator() : this(new ReflectionObjectPropertyComparator())
    {
    }
    internal ImportExportObjectPropertyComparator(IObjectPropertyComparator comparator)
    {
        this.comparator = comparator ?? throw new System.ArgumentNullException(nameof(comparator));
    }

    /// <summary>
    /// Result order is Claims, Properties, relying-party groups, service-provider groups, then the
    /// Client group holding whatever entries were not pulled out. Each pulled-out entry is removed
    /// from the flat list before it is expanded, so it is not reported twice.
    /// </summary>
    public IEnumerable<ImportResourceConflicts> DiffClients(ImportExportClient previous, ImportExportClient next)
    {
        var conflicts = comparator.Diff(previous, next).ToList();
        var importClientConflicts = new List<ImportResourceConflicts>();

        // XOR is true only when exactly one side had secrets; the added difference records just
        // the two flags under the Secrets name.
        if (previous.HadSecrets ^ next.HadSecrets)
        {
            conflicts.Add(new PropertyDifference(ImportResourceConflictConstants.Secrets, previous.HadSecrets,
                next.HadSecrets));
        }

        var claimConflicts = conflicts.FirstOrDefault(client =>
            client.PropertyName == ImportResourceConflictConstants.Claims);

        // The Claims group is added whenever the comparator reported a Claims difference, even if
        // the per-key comparison below yields an empty list.
        if (claimConflicts != null)
        {
            conflicts = conflicts.Where(conflict => conflict.PropertyName != ImportResourceConflictConstants.Claims)
                .ToList();

            var clientClaimsConflict =
                MapClientClaimsAndProperties(ImportResourceConflictConstants.Claims, claimConflicts);

            importClientConflicts.Add(clientClaimsConflict);
        }

        var propertyConflicts = conflicts.FirstOrDefault(client =>
            client.PropertyName == ImportResourceConflictConstants.Properties);

        // Properties are handled exactly like Claims: the same key/value expansion, grouped under
        // the Properties identifier.
        if (propertyConflicts != null)
        {
            conflicts = conflicts.Where(conflict => conflict.PropertyName != ImportResourceConflictConstants.Properties)
                .ToList();

            var clientPropertyConflict =
                MapClientClaimsAndProperties(ImportResourceConflictConstants.Properties, propertyConflicts);

            importClientConflicts.Add(clientPropertyConflict);
        }

        // The relying party is expanded into grouped field and claim-mapping conflicts only when
        // both clients have one. Otherwise any RelyingParty difference stays in the flat Client
        // group.
        if (previous.RelyingParty != null && next.RelyingParty != null)
        {
            conflicts = conflicts.Where(conflict =>
                    conflict.PropertyName != ImportResourceConflictConstants.RelyingParty)
                .ToList();

            var relyingPartyConflicts = this.MapWsFedClaimMappingsAndFields(previous.RelyingParty, next.RelyingParty,
                ImportResourceConflictConstants.RelyingParty);

            importClientConflicts.AddRange(relyingPartyConflicts);
        }

        // Same rule as the relying party: the SAML service provider is expanded only when both
        // clients have one.
        if (previous.ServiceProvider != null && next.ServiceProvider != null)
        {
            conflicts = conflicts.Where(conflict =>
                    conflict.PropertyName != ImportResourceConflictConstants.ServiceProvider)
                .ToList();

            var serviceProviderConflicts = this.MapSamlClaimMappingsAndFields(previous.ServiceProvider,
                next.ServiceProvider,
                ImportResourceConflictConstants.ServiceProvider);

            importClientConflicts.AddRange(serviceProviderConflicts);
        }

        // Only leftover differences, plus the Secrets flag if it was added above, land in the
        // Client group; no group is added when nothing is left.
        if (conflicts.Any())
        {
            var importClientOtherConflicts = new ImportResourceConflicts
            {
                Identifier = ImportResourceConflictConstants.Client,
                Conflicts = conflicts
            };

            importClientConflicts.Add(importClientOtherConflicts);
        }

        return importClientConflicts;
    }

    /// <summary>
    /// Claim types and identity resources have no nested collections to expand, so their flat
    /// differences go straight into one group.
    /// </summary>
    public IEnumerable<ImportResourceConflicts> DiffClaimTypes(ImportExportClaimType previous, ImportExportClaimType next)
    {
        var conflicts = comparator.Diff(previous, next).ToList();

        return BuildImportResourceConflicts(ImportResourceConflictConstants.ClaimTypes, conflicts);
    }

    public IEnumerable<ImportResourceConflicts> DiffIdentityResources(ImportExportIdentityResource previous,
        ImportExportIdentityResource next)
    {
        var conflicts =
            comparator.Diff(previous, next).ToList();

        return BuildImportResourceConflicts(ImportResourceConflictConstants.IdentityResources, conflicts);
    }

    /// <summary>
    /// Wraps the differences in a single group under the identifier, or returns an empty list when
    /// there are none, so this helper does not produce empty groups.
    /// </summary>
    private static IEnumerable<ImportResourceConflicts> BuildImportResourceConflicts(string identifier,
        List<PropertyDifference> diffs)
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

    public IEnumerable<ImportResourceConflicts>
        DiffProtectedResources(ImportExportProtectedResource previous, ImportExportProtectedResource next)
    {
        var conflicts = comparator.Diff(previous, next).ToList();
        var importResourceConflicts = new List<ImportResourceConflicts>();

        var scopesConflict =
            conflicts.FirstOrDefault(protectedResource =>
                protectedResource.PropertyName == ImportResourceConflictConstants.Scopes);

        if (scopesConflict != null)
        {
            conflicts = conflicts.Where(conflict => conflict.PropertyName != ImportResourceConflictConstants.Scopes)
                .ToList();

            // Unlike in DiffClients, the Scopes entry is replaced rather than only discarded:
            // MapScopeDiffs appends a joined-name difference to this same list, so the
            // ProtectedResources group can still show added or removed scopes.
            var identifiedScopeConflicts = MapScopeDiffs(scopesConflict, conflicts);

            importResourceConflicts.AddRange(identifiedScopeConflicts);
        }

        // The Secrets flag is appended after scope handling, so it follows any scope-name
        // difference inside the ProtectedResources group.
        if (previous.HadSecrets ^ next.HadSecrets)
        {
            conflicts.Add(new PropertyDifference(ImportResourceConflictConstants.Secrets, previous.HadSecrets,
                next.HadSecrets));
        }

        if (conflicts.Any())
        {
            // Per-scope groups were added first, so the ProtectedResources group always comes last
            // in the result.
            importResourceConflicts.Add(new ImportResourceConflicts
            {
                Identifier = ImportResourceConflictConstants.ProtectedResources, Conflicts = conflicts
            });
        }

        return importResourceConflicts;
    }

    /// <summary>
    /// Both sides of the Scopes difference must be List&lt;ImportExportScope&gt;, because the
    /// direct casts throw InvalidCastException otherwise. The method also appends to diffs as a
    /// side effect.
    /// </summary>
    private List<ImportResourceConflicts> MapScopeDiffs(PropertyDifference scopeConflicts, List<PropertyDifference> diffs)
    {
        var currentRequestedScopes = (List<ImportExportScope>)scopeConflicts.New;
        var previousScopeConflicts = (List<ImportExportScope>)scopeConflicts.Previous;

        // Names are joined in list order, so the comparison is order-sensitive: previous [read,
        // write] against new [write, read] gives "read, write" versus "write, read" and counts as
        // a difference.
        var scopeClaims = string.Join(", ",
            currentRequestedScopes!.Select(importExportScope => importExportScope.Name));
        var previousScopeClaims = string.Join(", ",
            previousScopeConflicts!.Select(importExportScope => importExportScope.Name));

        if (scopeClaims != previousScopeClaims)
        {
            diffs.Add(new PropertyDifference(ImportResourceConflictConstants.Scopes,
                previousScopeClaims,
                scopeClaims));
        }

        var scopeImportConflicts = new List<ImportResourceConflicts>();

        // Only scopes present on both sides by name get their own group, named after the scope,
        // and the group is added even when the comparator finds nothing in it. Added or removed
        // scopes appear only in the joined-name difference above. With duplicate names, the first
        // match on each side is compared.
        foreach (var importExportScope in currentRequestedScopes.Where(scope =>
                     previousScopeConflicts.Any(y => y.Name == scope.Name)))
        {
            var previousScope = previousScopeConflicts.FirstOrDefault(scope => scope.Name == importExportScope.Name);
            var newScope = currentRequestedScopes.FirstOrDefault(scope => scope.Name == importExportScope.Name);
            var scopeDiffs = comparator.Diff(previousScope, newScope).ToList();

            scopeImportConflicts.Add(new ImportResourceConflicts
                { Conflicts = scopeDiffs, Identifier = previousScope!.Name });
        }

        return scopeImportConflicts;
    }

    /// <summary>
    /// Both values must be sequences of string key/value pairs; if either is null or of another
    /// type, the as cast yields null and an InvalidCastException is thrown.
    /// </summary>
    private ImportResourceConflicts MapClientClaimsAndProperties(string identifier,
        PropertyDifference claimConflicts)
    {
        var previousConflictingValue = claimConflicts
            .Previous as IEnumerable<KeyValuePair<string, string>>;
        var newConflictingValues = claimConflicts.New as IEnumerable<KeyValuePair<string, string>>;

        if (previousConflictingValue is null || newConflictingValues is null)
        {
            throw new InvalidCastException();
        }

        var diffs = MapClientKeyValuePairDiffs(previousConflictingValue, newConflictingValues);

        var conflicts = new ImportResourceConflicts
        {
            Identifier = identifier,
            Conflicts = diffs
        };

        return conflicts;
    }

    /// <summary>
    /// Returns up to two groups, each only if it is non-empty: the relying party's other fields
    /// under conflictIdentifier, then its claim mappings under ClaimMappings.
    /// </summary>
    private List<ImportResourceConflicts> MapWsFedClaimMappingsAndFields(
        ImportExportRelyingParty previousRelyingParty, ImportExportRelyingParty nextRelyingParty,
        string conflictIdentifier)
    {
        List<ImportResourceConflicts> conflicts = new();

        ImportResourceConflicts conflict = new()
        {
            Identifier = conflictIdentifier, Conflicts = []
        };

        var relyingPartyConflicts = comparator.Diff(previousRelyingParty, nextRelyingParty)
            .ToList();

        // ClaimMappings is dropped here because it is re-diffed per key below; the literal must
        // equal the name the comparator reports for the filter to take effect.
        relyingPartyConflicts.RemoveAll(diff => diff.PropertyName == "ClaimMappings");

        if (relyingPartyConflicts.Any())
        {
            conflict.Conflicts.AddRange(relyingPartyConflicts);
            conflicts.Add(conflict);
        }

        var relyingPartyClaimMappingConflicts = new ImportResourceConflicts
        {
            Identifier = ImportResourceConflictConstants.ClaimMappings, Conflicts = []
        };

        relyingPartyClaimMappingConflicts.Conflicts = this.MapClientKeyValuePairDiffs(
            previousRelyingParty.ClaimMappings, nextRelyingParty.ClaimMappings);

        if (relyingPartyClaimMappingConflicts.Conflicts.Any())
        {
            conflicts.Add(relyingPartyClaimMappingConflicts);
        }

        return conflicts;
    }

    /// <summary>
    /// Result order is AssertionConsumerServices, SingleLogoutServices, ArtifactResolutionServices,
    /// ClaimMappings, then the remaining fields under conflictIdentifier; each group appears only
    /// when it holds at least one difference.
    /// </summary>
    private List<ImportResourceConflicts> MapSamlClaimMappingsAndFields(
        ImportExportServiceProvider previousServiceProvider, ImportExportServiceProvider nextServiceProvider,
        string conflictIdentifier)
    {
        List<ImportResourceConflicts> conflicts = [];

        ImportResourceConflicts conflict = new()
        {
            Identifier = conflictIdentifier, Conflicts = []
        };

        // Skipped when both lists are empty, since there is nothing to pair; the Count check below
        // also drops lists that match exactly.
        if (previousServiceProvider.AssertionConsumerServices.Any() ||
            nextServiceProvider.AssertionConsumerServices.Any())
        {
            var enpoints = EndpointAsPropertyDifferences("AssertionConsumerServices",
                previousServiceProvider.AssertionConsumerServices, nextServiceProvider.AssertionConsumerServices);

            if (enpoints.Conflicts.Count > 0)
            {
                conflicts.Add(enpoints);
            }
        }

        if (previousServiceProvider.SingleLogoutServices.Any() ||
            nextServiceProvider.SingleLogoutServices.Any())
        {
            var enpoints = EndpointAsPropertyDifferences("SingleLogoutServices",
                previousServiceProvider.SingleLogoutServices, nextServiceProvider.SingleLogoutServices);

            if (enpoints.Conflicts.Count > 0)
            {
                conflicts.Add(enpoints);
            }
        }

        if (previousServiceProvider.ArtifactResolutionServices.Any() ||
            nextServiceProvider.ArtifactResolutionServices.Any())
        {
            var enpoints = EndpointAsPropertyDifferences("ArtifactResolutionServices",
                previousServiceProvider.ArtifactResolutionServices,
                nextServiceProvider.ArtifactResolutionServices);

            if (enpoints.Conflicts.Count > 0)
            {
                conflicts.Add(enpoints);
            }
        }

        var claimMappings = MapClientKeyValuePairDiffs(previousServiceProvider.ClaimMappings,
            nextServiceProvider.ClaimMappings);

        if (claimMappings.Any())
        {
            var claimMappingsConflictResource = new ImportResourceConflicts
            {
                Identifier = ImportResourceConflictConstants.ClaimMappings, Conflicts = claimMappings
            };

            conflicts.Add(claimMappingsConflictResource);
        }

        // The comparator diff is taken last and stripped of the four properties already expanded
        // above, so they are not reported twice; these literals must equal the names the
        // comparator reports.
        var nonEndpointAndClaimMappingsSamlRpProps = comparator.Diff(previousServiceProvider, nextServiceProvider)
            .ToList();

        nonEndpointAndClaimMappingsSamlRpProps.RemoveAll(diff =>
            diff.PropertyName == "AssertionConsumerServices" ||
            diff.PropertyName == "ArtifactResolutionServices" ||
            diff.PropertyName == "SingleLogoutServices" ||
            diff.PropertyName == "ClaimMappings");

        if (nonEndpointAndClaimMappingsSamlRpProps.Any())
        {
            conflict.Conflicts.AddRange(nonEndpointAndClaimMappingsSamlRpProps);
            conflicts.Add(conflict);
        }

        return conflicts;
    }

    /// <summary>
    /// Pairs endpoints by Index, not by position. Example: previous indices {0, 1} and next {1, 2}
    /// give 0 removed (previous, null), 1 compared with Equals and reported only if unequal, and 2
    /// added (null, next). Every entry uses the Endpoint property name. The group is returned even
    /// when empty, so callers check Count.
    /// </summary>
    private ImportResourceConflicts EndpointAsPropertyDifferences(string identifier,
        IEnumerable<ImportExportSamlService> previousServices, IEnumerable<ImportExportSamlService> nextServices)
    {
        var endpointConflicts = new ImportResourceConflicts
            { Identifier = identifier, Conflicts = new List<PropertyDifference>() };

        var previousServiceEndPoints = previousServices.OrderBy(prevEndpoint => prevEndpoint.Index);

        var nextServicesEndpoints = nextServices.OrderBy(nextEndpoint => nextEndpoint.Index).ToList();

        foreach (var previousService in previousServiceEndPoints)
        {
            var nextService = nextServicesEndpoints.FirstOrDefault(endpoint => endpoint.Index == previousService.Index);
            if (nextService is not null)
            {
                if (!nextService.Equals(previousService))
                {
                    endpointConflicts.Conflicts.Add(new PropertyDifference(
                        ImportResourceConflictConstants.Endpoint,
                        previousService,
                        nextService));
                }

                // Removing the matched endpoint keeps it out of the additions loop below, and with
                // duplicate indexes it lets each previous endpoint take a different next one.
                nextServicesEndpoints.Remove(nextService);
            }
            
            if (nextService is null)
            {
                endpointConflicts.Conflicts.Add(new PropertyDifference(
                    ImportResourceConflictConstants.Endpoint,
                    previousService,
                    null));
            }
        }

        foreach (var nextService in nextServicesEndpoints)
        {
            endpointConflicts.Conflicts.Add(new PropertyDifference(
                ImportResourceConflictConstants.Endpoint,
                null,
                nextService));
        }

        return endpointConflicts;
    }

    /// <summary>
    /// Matches pairs by key and reports changed values first, then keys found only in the previous
    /// set (new value null), then keys found only in the new set (previous value null). Example:
    /// previous {a=1, b=2} and new {a=1, b=3, c=4} give b: 2 to 3 and c: null to 4; a is unchanged
    /// and produces nothing.
    /// </summary>
    private List<PropertyDifference> MapClientKeyValuePairDiffs(
        IEnumerable<KeyValuePair<string, string>> previousPairs,
        IEnumerable<KeyValuePair<string, string>> newPairs)
    {
        var diffs = new List<PropertyDifference>();

        // Working copies are taken so that matched pairs can be removed without touching the
        // caller's sequences.
        var newKeyValuePairs = newPairs.ToList();

        var previousKeyValuePairs = previousPairs.ToList();

        // The matching pairs are materialized with ToList before the loop, so removing from
        // newKeyValuePairs inside the loop does not disturb the enumeration.
        foreach (var newKeyValuePair in newKeyValuePairs.Where(scope =>
                         previousKeyValuePairs.Any(y => y.Key == scope.Key)).ToList())
        {
            var previousPropertyConflict = previousKeyValuePairs.FirstOrDefault(kvp => kvp.Key == newKeyValuePair.Key);

            if (newKeyValuePair.Value != previousPropertyConflict.Value)
            {
                diffs.Add(new PropertyDifference(newKeyValuePair.Key,
                    previousPropertyConflict.Value,
                    newKeyValuePair.Value));
            }

            // Both matched pairs are removed whether or not their values differed, so only
            // unmatched pairs remain for the removal and addition lists below. Remove finds a pair
            // by key and value together.
            newKeyValuePairs.Remove(newKeyValuePair);
            previousKeyValuePairs.Remove(previousPropertyConflict);
        }

        diffs.AddRange(previousKeyValuePairs.Select(prevClaimMapping =>
            new PropertyDifference(prevClaimMapping.Key, prevClaimMapping.Value, null)));

        diffs.AddRange(newKeyValuePairs.Select(nextClaimMapping =>
            new PropertyDifference(nextClaimMapping.Key, null, nextClaimMapping.Value)));

        return diffs;
    }
}
