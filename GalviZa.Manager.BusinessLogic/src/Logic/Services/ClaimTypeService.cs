/*
 * Manages claim types held in a store obtained from the store factory, converting between the
 * service ClaimType model and the store's ISSOClaimType with ToSSOClaimType and ToService. Besides
 * create, read, update and delete, it filters and orders the list and returns allowed values of
 * dictionary types. It also checks user claims against the stored types: each claim type must
 * exist, its value must fit the type, and required types must be present. Lookups load all claim
 * types and filter them in memory.
 */
using GalviZa.Manager.BusinessLogic.Entities.Exceptions;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Extensions;
using GalviZa.Manager.BusinessLogic.Mappers;
using GalviZa.Manager.Models;
using Microsoft.AspNetCore.Identity;
using Cydetra.CustomIdentity.Exceptions;
using Cydetra.CustomIdentity.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using GalviZa.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services;

public class ClaimTypeService : IClaimTypeService
{
    /// <summary>
    /// Created once in the constructor and used by every method.
    /// </summary>
    private readonly ISSOClaimTypeStore claimTypeStore;
    private readonly ILookupNormalizer normalizer;

    public ClaimTypeService(ISSOStoreFactory storeFactory, ILookupNormalizer normalizer)
    {
        ArgumentNullException.ThrowIfNull(argument: storeFactory, paramName: nameof(storeFactory));

        this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        this.claimTypeStore = storeFactory.CreateClaimTypeStore();
    }

    public async Task<ClaimType> Create(ClaimType claimType)
    {
        if (claimType == null)
        {
            throw new ArgumentNullException(paramName: nameof(claimType));
        }

        // Names that are only whitespace are rejected as well as null or empty ones.
        if (string.IsNullOrWhiteSpace(value: claimType.Name))
        {
            throw new EmptyClaimNameException(message: "Claim type name cannot be null");
        }

        // The normalizer is passed in so the stored type's normalized name comes from the same
        // normalizer that Get uses for filtering.
        ISSOClaimType newClaim =
            await this.claimTypeStore.CreateClaimType(claimType: claimType.ToSSOClaimType(normalizer: this.normalizer));

        return newClaim.ToService();
    }

    public async Task Delete(ClaimType claimType)
    {
        if (claimType == null)
        {
            throw new ArgumentNullException(paramName: nameof(claimType));
        }

        await this.claimTypeStore.DeleteClaimType(claimType: claimType.ToSSOClaimType(normalizer: this.normalizer));
    }

    public async Task<ClaimType> GetById(string id)
    {
        if (string.IsNullOrWhiteSpace(value: id))
        {
            throw new ArgumentNullException(paramName: nameof(id));
        }

        // Loads every claim type and matches the Id exactly, so the cost of a lookup grows with
        // the number of types.
        ISSOClaimType claimType =
            (await this.claimTypeStore.GetAllClaimTypes()).FirstOrDefault(predicate: claimType =>
                claimType.Id == id);
        if (claimType == null)
        {
            throw new ClaimTypeNotFoundException(message: "Cannot find claim type with Id");
        }

        return claimType.ToService();
    }

    /// <summary>
    /// Only Dictionary types yield values; a ValueType that cannot be parsed, or any other type,
    /// returns an empty result. TotalAllowedValues always holds the filtered count. The values
    /// themselves are returned only when no threshold is given or the count fits it: with 50
    /// matches and a threshold of 20, TotalAllowedValues is 50 and AllowedValues is not assigned.
    /// </summary>
    public ClaimTypeAllowedValues GetAllowedValues(ClaimType claimType, string query = null,
        int? threshold = default(int?))
    {
        var claimTypeValues = new ClaimTypeAllowedValues();
        // Enum.TryParse here is case-sensitive, so the ValueType text must match an enum name
        // exactly.
        if (Enum.TryParse(value: claimType.ValueType, result: out GalviZaClaimValueType result))
        {
            if (result != GalviZaClaimValueType.Dictionary)
            {
                return claimTypeValues;
            }

            List<string> list = claimType.AllowedValues;
            if (!string.IsNullOrWhiteSpace(value: query))
            {
                // StartsWith with a string argument compares case-sensitively, so "Ad" does not
                // match "admin"; the filter is applied before counting.
                list = list.Where(predicate: value => value.StartsWith(value: query)).ToList();
            }

            claimTypeValues.TotalAllowedValues = list.Count;
            if (!threshold.HasValue || list.Count <= threshold.Value)
            {
                claimTypeValues.AllowedValues = list;
            }

            return claimTypeValues;
        }

        return claimTypeValues;
    }

    /// <summary>
    /// The name filter is a normalized substring match, so "mail" finds "Email" regardless of case.
    /// Orderings are checked with Validate and then chained: the first sets the primary order and
    /// each later one is applied to the already ordered sequence.
    /// </summary>
    public async Task<IList<ClaimType>> Get(string name = null, IList<ClaimTypeOrderBy> ordering = null)
    {
        List<ISSOClaimType> list = (await claimTypeStore.GetAllClaimTypes()).ToList();
        if (!string.IsNullOrWhiteSpace(value: name))
        {
            list = list
                .Where(predicate: claimType =>
                    normalizer.NormalizeName(name: claimType.Name).Contains(value: normalizer.NormalizeName(name: name)))
                .ToList();
        }

        // A null or empty ordering list keeps the order returned by the store.
        if (ordering?.Any() ?? false)
        {
            if (!ordering.Validate())
            {
                throw new ValidationException(message: "Invalid Ordering Received");
            }

            IOrderedEnumerable<ISSOClaimType> tmpQuery = list.ApplyOrdering(orderBy: ordering.First());
            foreach (ClaimTypeOrderBy claimTypeOrderBy in ordering.Skip(count: 1))
            {
                tmpQuery = tmpQuery.ApplyOrdering(orderBy: claimTypeOrderBy);
            }

            list = tmpQuery.ToList();
        }

        return list.Select(selector: x => x.ToService()).ToList();
    }

    public async Task<ClaimType> Update(ClaimType claimType)
    {
        if (claimType == null)
        {
            throw new ArgumentNullException(paramName: nameof(claimType));
        }

        ISSOClaimType updateClaimType =
            await this.claimTypeStore.UpdateClaimType(claimType: claimType.ToSSOClaimType(normalizer: this.normalizer));
        return updateClaimType.ToService();
    }

    /// <summary>
    /// Null or empty input passes without calling the store.
    /// </summary>
    public async Task ValidateClaims(IList<Claim> claims)
    {
        if (claims == null || !claims.Any())
        {
            return;
        }

        List<ISSOClaimType> ssoClaimTypes = (await claimTypeStore.GetAllClaimTypes()).ToList();
        List<ISSOClaimType> claimTypes =
            ssoClaimTypes.Where(predicate: existingClaim => claims.Any(predicate: y => y.Type == existingClaim.Name))
                .ToList();
        // Compares the number of distinct claim types sent with the number of stored types whose
        // name appears among them; a difference means at least one sent type is unknown. Each
        // claim with an unknown type, duplicates included, adds one message to the exception text.
        if (claimTypes.Count !=
            claims.Select(selector: claim => claim.Type).Distinct().Count())
        {
            throw new ClaimTypeNotFoundException(
                message: string.Join(separator: ',',
                    values: claims
                        .Where(predicate: claim =>
                            claimTypes.All(predicate: claimType => claimType.Name != claim.Type))
                        .Select(selector: claim => $"Could not find ClaimType of '{claim.Type}'")));
        }

        foreach (Claim claim in claims)
        {
            // Single relies on exactly one stored type per name; the existence check above rules
            // out zero matches.
            ISSOClaimType claimType = ssoClaimTypes.Single(predicate: ct => claim.Type == ct.Name);
            if (!ValidateClaimValue(claimValue: claim.Value, claimType: claimType))
            {
                throw new ClaimTypeWrongTypeException(
                    message:
                    $"Claim type {claimType.Name} has value '{claim.Value}' which is not the right type ({claim.Value.GetType()})");
            }

            // A Bool claim type may appear only once in the set; two claims of that type are
            // rejected even when their values are equal.
            if (claimType.ValueType == SSOClaimValueType.Bool &&
                claims.Count(predicate: x => x.Type == claim.Type) > 1)
            {
                throw new ClaimTypeAlreadyExistsException(message: "Boolean claim type '" + claimType.Name +
                                                                   "' has multiple values.");
            }
        }
    }

    /// <summary>
    /// A Dictionary value must equal exactly one allowed entry, compared case-sensitively, so an
    /// allowed list holding the value twice fails. String and unlisted value types accept any
    /// value. DateTime.TryParse uses the current culture.
    /// </summary>
    private static bool ValidateClaimValue(string claimValue, ISSOClaimType claimType)
    {
        return claimType.ValueType switch
        {
            SSOClaimValueType.Bool => bool.TryParse(value: claimValue, result: out bool _),
            SSOClaimValueType.DateTime => DateTime.TryParse(s: claimValue, result: out DateTime _),
            SSOClaimValueType.Dictionary => claimType.AllowedValues.Count(predicate: allowedValue =>
                allowedValue == claimValue) == 1,
            SSOClaimValueType.Integer => int.TryParse(s: claimValue, result: out int _),
            SSOClaimValueType.String => true,
            _ => true
        };
    }

    /// <summary>
    /// Only types with IsRequired are checked. A required type is unsatisfied if no claim has its
    /// name, or if the first such claim has a null or empty value; later claims of the same type
    /// are ignored. All unsatisfied names go into one exception, and a null collection passes when
    /// no types are required.
    /// </summary>
    public async Task ValidateRequiredClaims(ICollection<Claim> claimsUnderValuation)
    {
        var claimTypesToMatch = (await this.claimTypeStore.GetAllClaimTypes()).Where(predicate: claimType => claimType.IsRequired).ToList();

        var unsatisfiedClaims = new List<ISSOClaimType>();

        if (claimTypesToMatch.Any() && claimsUnderValuation == null)
        {
            unsatisfiedClaims = claimTypesToMatch;
        }
        else
        {
            foreach (ISSOClaimType requiredClaim in claimTypesToMatch)
            {
                Claim claim = claimsUnderValuation?.FirstOrDefault(predicate: claim => claim.Type == requiredClaim.Name);

                if (claim == null || string.IsNullOrEmpty(value: claim.Value))
                {
                    unsatisfiedClaims.Add(item: requiredClaim);
                }
            }
        }

        if (unsatisfiedClaims.Any())
        {
            throw new MissingRequiredClaimTypeException(message: "Missing Required ClaimType(s) of '" +
                                                                 string.Join(separator: ',',
                                                                     values: unsatisfiedClaims.Select(selector: claim =>
                                                                         claim.Name)) + "'");
        }
    }
}
