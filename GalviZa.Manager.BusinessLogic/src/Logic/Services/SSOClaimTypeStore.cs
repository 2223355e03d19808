/*
 * Manages claim type definitions through a unit of work that each public method creates for
 * itself, converting between ISSOClaimType objects and stored claim type entities with mapper
 * extensions (those that build entities also take the lookup normalizer). Each write reads from
 * and writes to the ClaimTypeRepository, commits, then reads the stored result back to return it.
 * Reserved claim types are protected: they cannot be deleted, a single update may change only some
 * of their fields, and bulk updates skip them. A stored type's name cannot change through either
 * update path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using GalviZa.Manager.BusinessLogic.Mappers;
using Cydetra.CustomIdentity.Interfaces;
using Cydetra.CustomIdentity.Exceptions;

namespace GalviZa.Manager.BusinessLogic.Logic.Services;

public class SSOClaimTypeStore : ISSOClaimTypeStore
{
    private readonly IIdentityUnitOfWorkFactory identityUnitOfWorkFactory;
    private readonly ILookupNormalizer normalizer;

    public SSOClaimTypeStore(IIdentityUnitOfWorkFactory identityUnitOfWorkFactory, ILookupNormalizer normalizer)
    {
        ArgumentNullException.ThrowIfNull(identityUnitOfWorkFactory);
        ArgumentNullException.ThrowIfNull(normalizer);

        this.identityUnitOfWorkFactory = identityUnitOfWorkFactory;
        this.normalizer = normalizer;
    }

    public virtual async Task<ISSOClaimType> CreateClaimType(ISSOClaimType claimType)
    {
        ArgumentNullException.ThrowIfNull(claimType);

        using var uow = identityUnitOfWorkFactory.Create();
        // A claim type whose name is already stored is refused here with an exception, before any
        // entity is built or added.
        var existingClaim = await uow.ClaimTypeRepository.GetByName(claimType.Name);
        if (existingClaim != null)
        {
            throw new ClaimTypeAlreadyExistsException($"Claim type with name '{claimType.Name}' already exists");
        }

        var claim = claimType.ToGalviZaClaimType(normalizer);
        await uow.ClaimTypeRepository.Add(claim);
        await uow.Commit();

        // The type is read back by name after the commit, so the caller gets the stored row rather
        // than its own input.
        return (await uow.ClaimTypeRepository.GetByName(claimType.Name)).ToSSOClaimType();
    }

    public virtual async Task DeleteClaimType(ISSOClaimType claimType)
    {
        ArgumentNullException.ThrowIfNull(claimType);

        using var uow = identityUnitOfWorkFactory.Create();
        // Only the Id of the passed object is used to find the row; its other fields are ignored.
        var dbClaimType = await uow.ClaimTypeRepository.GetByKey(claimType.Id);

        if (dbClaimType == null)
        {
            throw new ClaimTypeNotFoundException("Cannot find claim type with id : " + claimType.Id);
        }

        if (dbClaimType.Reserved)
        {
            throw new UpdatingReservedClaimTypeException("Cannot update reserved claim type");
        }

        await uow.ClaimTypeRepository.Delete(dbClaimType);
        await uow.Commit();
    }

    public virtual async Task<IEnumerable<ISSOClaimType>> GetAllClaimTypes()
    {
        using var uow = identityUnitOfWorkFactory.Create();
        return (await uow.ClaimTypeRepository.GetAll()).Select(claimTypes => claimTypes.ToSSOClaimType());
    }

    public virtual async Task<ISSOClaimType> UpdateClaimType(ISSOClaimType claimType)
    {
        ArgumentNullException.ThrowIfNull(claimType);

        using var uow = identityUnitOfWorkFactory.Create();
        var existingClaimTypeOrNull = await uow.ClaimTypeRepository.GetByKey(claimType.Id);
        var existingClaimType = existingClaimTypeOrNull;

        if (existingClaimType == null)
        {
            throw new ClaimTypeNotFoundException("Claim Type with id '" + claimType.Id + "' does not exist");
        }

        if (existingClaimType.Reserved)
        {
            // For a reserved type, every field compared here must equal its stored value. So only
            // DisplayName, IsRequired and IsUserEditable can change. Allowed values can also
            // change when the stored type is not an enum.
            if (claimType.ValueType != existingClaimType.ValueType.ToSSOClaimValueType() || claimType.Id != existingClaimType.Id || claimType.RegularExpressionValidationRule != existingClaimType.Rule
                || claimType.RegularExpressionValidationFailureDescription != existingClaimType.RuleValidationFailureDescription || claimType.Name != existingClaimType.Name
                || claimType.Description != existingClaimType.Description || DoAllowedValuesDiffer(claimType, existingClaimType.ToSSOClaimType()))
            {
                throw new UpdatingReservedClaimTypeException("Cannot update reserved claim type reserved fields");
            }
        }

        // This name check covers non-reserved types. A reserved type with a new name has already
        // been refused above, so the assignment below always writes the stored name.
        if (claimType.Name != existingClaimType.Name)
        {
            throw new CannotUpdateClaimTypeNameException("Cannot update claim type name");
        }

        existingClaimType.Name = claimType.Name;
        existingClaimType.DisplayName = claimType.DisplayName;
        existingClaimType.Description = claimType.Description;
        existingClaimType.Rule = claimType.RegularExpressionValidationRule;
        existingClaimType.RuleValidationFailureDescription = claimType.RegularExpressionValidationFailureDescription;
        existingClaimType.Required = claimType.IsRequired;
        existingClaimType.ValueType = claimType.ValueType.ToGalviZaClaimValueType();
        existingClaimType.UserEditable = claimType.IsUserEditable;
        // Allowed values are replaced as a whole by new entities tied to this Id. An empty input
        // list leaves the type with none.
        existingClaimType.AllowedValues = claimType.AllowedValues.Select(allowedValue => new GalviZaEnumClaimTypeValue()
        {
            Value = allowedValue,
            ClaimTypeId = existingClaimType.Id
        }).ToList();

        await uow.ClaimTypeRepository.Update(existingClaimType);
        await uow.Commit();

        // The row is read again by key after the commit so the result reflects the stored state.
        return (await uow.ClaimTypeRepository.GetByKey(claimType.Id)).ToSSOClaimType();
    }

    public virtual async Task<IEnumerable<ISSOClaimType>> BulkUpdateClaimTypes(IEnumerable<ISSOClaimType> claimTypesToUpdate)
    {
        ArgumentNullException.ThrowIfNull(claimTypesToUpdate);

        using var uow = identityUnitOfWorkFactory.Create();

        // Reserved types are matched to the inputs by name, not by Id.
        var reservedClaimTypes = await uow.ClaimTypeRepository.GetReservedClaimTypes();
        // GetAllClaimTypes opens its own unit of work, separate from uow, to map each stored Id to
        // its current name.
        var storedNames = (await GetAllClaimTypes()).ToDictionary(claimType => claimType.Id, claimType => claimType.Name);
        var typesToUpdate = claimTypesToUpdate.ToList();
        // Any input whose name equals a reserved type's name is dropped without an error, even if
        // its other fields differ.
        var typesToUpdateExcludingReservedClaimTypes = typesToUpdate
            .Where(claimType => reservedClaimTypes.All(ctToUpdate => ctToUpdate.Name != claimType.Name))
            .ToList();

        foreach (var claimType in typesToUpdateExcludingReservedClaimTypes)
        {
            // As in UpdateClaimType, no type can be renamed, so a reserved type's id under
            // another name is refused too.
            if (storedNames.TryGetValue(claimType.Id, out var storedName) && storedName != claimType.Name)
            {
                throw new CannotUpdateClaimTypeNameException("Cannot update claim type name");
            }

            // The entity is built from the input alone. This differs from UpdateClaimType, which
            // loads the stored row and changes it.
            var idxClaimType = claimType.ToGalviZaClaimType(normalizer);
            await uow.ClaimTypeRepository.Update(idxClaimType);
        }

        // One commit covers every update. A rename exception is thrown before this line is
        // reached.
        await uow.Commit();

        // filter what to return to the admin UI
        return (await GetAllClaimTypes()).Where(dbClaimType => typesToUpdate.Any(claimType => claimType.Id == dbClaimType.Id) && !dbClaimType.IsReserved);
    }

    public virtual async Task<IEnumerable<ISSOClaimType>> BulkCreateClaimTypes(IEnumerable<ISSOClaimType> claimTypesToAdd)
    {
        ArgumentNullException.ThrowIfNull(claimTypesToAdd);

        using var uow = identityUnitOfWorkFactory.Create();
        // The input is listed once so that the entity mapping and the name lookup below read the
        // same items.
        var adminUiClaimTypes = claimTypesToAdd.ToList();

        var idxClaimTypes = adminUiClaimTypes.Select(adminUiClaimType => adminUiClaimType.ToGalviZaClaimType(normalizer)).ToList();
        // Unlike CreateClaimType, this method does not check names for duplicates before adding.
        await uow.ClaimTypeRepository.BulkAdd(idxClaimTypes);

        await uow.Commit();

        var claimTypeNames = adminUiClaimTypes.Select(claimType => claimType.Name);

        // The types are read back by the input names, inside the same unit of work, after the
        // commit.
        var claimTypes = await uow.ClaimTypeRepository.GetRangeNames(claimTypeNames);

        return claimTypes.Select(idxClaimType => idxClaimType.ToSSOClaimType());
    }

    /// <summary>
    /// Allowed values are compared only for enum types; for any other value type they are treated
    /// as unchanged. Values added to the new list and values left out of it both count. For
    /// example, new {a, b} against stored {a, b, c} gives true.
    /// </summary>
    private bool DoAllowedValuesDiffer(ISSOClaimType newClaimType, ISSOClaimType existingClaimType)
    {
        // The stored type's value type decides this, not the value type of the new claim type.
        if (existingClaimType.ValueType != SSOClaimValueType.Enum)
        {
            return false;
        }
        // Except yields distinct values, so duplicates don't count. For example, new {a, a}
        // against stored {a} gives an empty result and returns false.
        var differ = newClaimType.AllowedValues.Except(existingClaimType.AllowedValues).Union(existingClaimType.AllowedValues.Except(newClaimType.AllowedValues));
        return differ.Any();
    }

}
