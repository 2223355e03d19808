/*
 * Merges one user into another through IUserService. MergeUser loads both users by subject id and
 * returns an error result if either is missing. It then applies each ClaimMergeAction in list
 * order: the "role" type goes through role calls on the service, and every other type edits the
 * destination's claim list in memory. A single Update at the end saves the destination, and only
 * then is the source deleted, if requested.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.MergeUser;

public class MergeUserService : IMergeUserService
{
    private readonly IUserService userService;

    public MergeUserService(IUserService userService)
    {
        this.userService = userService;
    }

    public async Task<MergeUserResult> MergeUser(string sourceId, MergeUserDto mergeUserDto)
    {
        // A missing user produces an error result rather than an exception, before any change is
        // made.
        var sourceUser = await userService.GetBySubject(sourceId);

        if (sourceUser == null)
        {
            return MergeUserResult.Error("Invalid source user");
        }
            
        var destUser = await userService.GetBySubject(mergeUserDto.DestinationUserId);
        if (destUser == null)
        {
            return MergeUserResult.Error("Invalid destination user");    
        }
        
        // ClaimMergeActions must not be null. Two entries for the same claim type are applied one
        // after the other.
        foreach (var claimMergeAction in mergeUserDto.ClaimMergeActions)
        {
            // MergeAction.Ignore leaves this claim type unchanged on the destination.
            if(claimMergeAction.Action == MergeAction.Ignore) continue;
                
            if(claimMergeAction.ClaimType == "role")
            {
                // merge roles
                var sourceRoles = sourceUser.Roles;
                if (claimMergeAction.Action == MergeAction.Replace) // remove destination roles if replacing
                {
                    var destRoleList = destUser.Roles?.Select(x => x.Name).ToList();
                    if (destRoleList?.Count != 0)
                    {
                        // The roles are deleted here and destUser.Roles is refreshed, so the
                        // check below adds back the source's roles that were just deleted.
                        destUser.Roles = (await userService.DeleteRoles(destUser, destRoleList)).Roles;
                    }
                }
                    
                // add roles that don't already exist
                var rolesToAdd = new List<string>();
                foreach (var role in sourceRoles)
                {
                    // Example: source roles admin and user, destination roles user and audit.
                    // Merge adds only admin. Replace deletes user and audit, then, if the
                    // refreshed list is empty, adds admin and user. If destUser.Roles is null,
                    // nothing is added.
                    if(destUser.Roles != null && destUser.Roles.All(x => x.Name != role.Name)) rolesToAdd.Add(role.Name);
                }

                if(rolesToAdd.Any()) await userService.AddRoles(destUser, rolesToAdd);
            }
            else
            {
                // merge claims
                var sourceClaims = sourceUser.Claims.Where(x => x.Type == claimMergeAction.ClaimType);

                if (claimMergeAction.Action == MergeAction.Replace) // remove destination claims if replacing
                {
                    // Copies the claims to a list, removes this type, and assigns the copy back,
                    // so the Add calls below go into the new list.
                    var destClaims = destUser.Claims.ToList();
                    destClaims.RemoveAll(x => x.Type == claimMergeAction.ClaimType);
                    destUser.Claims = destClaims;
                }

                // add claims that don't already exist
                foreach (var sourceClaim in sourceClaims)
                {
                    // A source claim is skipped only when the destination already has one with the
                    // same type and value. Example: the destination has email a and the source has
                    // emails a and b. Merge adds only b; Replace removes a, then adds a and b.
                    if(!destUser.Claims.Any(x => x.Type == sourceClaim.Type && x.Value == sourceClaim.Value))
                        destUser.Claims.Add(sourceClaim);
                }
            }
        }

        await userService.Update(destUser);
        // This runs only after Update returns, so an Update that throws leaves the source user in
        // place.
        if (mergeUserDto.DeleteAfterMerge) await userService.Delete(sourceUser);
            
        return MergeUserResult.Success();
    }
}
