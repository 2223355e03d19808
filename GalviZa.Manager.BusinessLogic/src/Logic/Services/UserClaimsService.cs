/*
 * Reads and replaces the claims a user may edit, where a claim type counts as editable when its
 * IsUserEditable flag is set in the claim type store. Reading merges the user's stored claims of
 * editable types with blank entries for the editable types the user lacks. Writing checks the
 * submitted claims against the editable types, removes every stored claim of an editable type,
 * adds the submitted ones, leaves claims of other types as they are, and saves the user.
 */
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Mappers;
using Cydetra.CustomIdentity.Interfaces;
using System.Linq;

namespace GalviZa.Manager.BusinessLogic.Logic.Services;

public class UserClaimsService : IUserClaimsService
{
    private readonly ISSOUserStore userStore;
    private readonly ISSOClaimTypeStore claimTypeStore;
        
    public UserClaimsService(ISSOStoreFactory storeFactory)
    {
        ArgumentNullException.ThrowIfNull(storeFactory, nameof(storeFactory));
        userStore = storeFactory.CreateUserStore();
        claimTypeStore = storeFactory.CreateClaimTypeStore();
    }

    public async Task<UserClaim> GetUserEditableClaims(User user)
    {
        var claimTypes = await claimTypeStore.GetAllClaimTypes();
        var userEditableClaimTypes = claimTypes.Where(claimType => claimType.IsUserEditable);
            
        var dbUser = await userStore.FindUserById(user.Subject);
            
        // Claims of non-editable types are dropped from the result; e.g. editable types A and B
        // with stored claims A=1 and C=2 keep only A=1 here.
        var userClaimTypes = dbUser.Claims.Where(userClaim => userEditableClaimTypes.Any(editableClaimType => editableClaimType.Name == userClaim.ClaimType)).ToList();
        foreach (var editableClaim in userEditableClaimTypes)
        {
            // Each editable type missing from the user gets a placeholder with Id 0 and no value,
            // so the example above returns A=1 plus an empty B; placeholders are only in the
            // result, not saved.
            if (userClaimTypes.FirstOrDefault(userClaim => userClaim.ClaimType == editableClaim.Name) == null)
            {
                userClaimTypes.Add(new GalviZaClaim
                {
                    Id = 0,
                    ClaimType = editableClaim.Name,
                    UserId = dbUser.Id,
                });
            }
        }
            
        var userClaims = new UserClaim
        {
            Subject = dbUser.Id,
            Claims = userClaimTypes.Select(userClaim => userClaim.ToDto()).ToList(),
        };
        return userClaims;
    }

    public async Task<User> UpdateUserEditableClaims(UserClaim userClaim)
    {
        // Null values are rejected before any store access.
        if (userClaim.Claims.Any(c => c.Value == null))
        {
            throw new UserClaimsNullException();
        }
        
        var dbUser = await userStore.FindUserById(userClaim.Subject);
        var claimTypes = await claimTypeStore.GetAllClaimTypes();

        // ToDictionary throws ArgumentException if two editable claim types share a name.
        var editableClaimTypesByName = claimTypes
            .Where(claimType => claimType.IsUserEditable)
            .ToDictionary(c => c.Name, c => c);

        if (userClaim.Claims.Count > 0)
        {
            // Every submitted claim needs a non-null type that is editable; an empty list skips
            // this check and so clears all editable claims below.
            if (!userClaim.Claims.All(c => c.Type != null && editableClaimTypesByName.ContainsKey(c.Type)))
            {
                throw new NonEditableUserClaimException();
            }
        }
        
        // ToList takes a snapshot so removing from dbUser.Claims does not change the collection
        // being enumerated.
        dbUser.Claims
            .Where(x => editableClaimTypesByName.ContainsKey(x.ClaimType))
            .ToList()
            .ForEach(c => dbUser.Claims.Remove(c));
        
        // Submitted claims replace the removed ones, e.g. stored A=1 and C=2 with submitted A=5
        // become C=2 and A=5.
        foreach (var claim in userClaim.Claims) 
        {
            dbUser.Claims.Add(new GalviZaClaim
            {
                ClaimType = claim.Type,
                ClaimValue = claim.Value
            });
        }
        
        var updatedUser = await userStore.UpdateUser(dbUser);

        return updatedUser.ToService();
    }
}
