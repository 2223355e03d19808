/*
 * Manages roles and their user and claim links through an identity unit of work. Each public
 * method opens its own unit of work from the factory and works through its RoleManager. Commit is
 * reached only after every RoleManager result has succeeded; any check or failed result throws a
 * specific exception first. Role names are matched in normalised form through the injected lookup
 * normaliser. User searches are handed to query objects built by the user query factory.
 */
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Entities.Exceptions;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using GalviZa.Manager.BusinessLogic.Logic.Extensions;
using GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries;
using GalviZa.Manager.BusinessLogic.Mappers;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Cydetra.CustomIdentity.Exceptions;
using Cydetra.CustomIdentity.Interfaces;
using Cydetra.CustomIdentity.Models;
using System.Security.Claims;
using RoleFields = Cydetra.CustomIdentity.Models.RoleFields;

namespace GalviZa.Manager.BusinessLogic.Logic.Services;

/// <summary>
/// Keeps no state between calls beyond the three injected dependencies, and every public method is
/// virtual, so a subclass can replace any single operation.
/// </summary>
public class SSORoleStore : ISSORoleStore
{
    private readonly IIdentityUnitOfWorkFactory identityUnitOfWorkFactory;
    private readonly ILookupNormalizer normaliser;
    private readonly IUserQueryFactory userQueryFactory;

    /// <summary>
    /// Each dependency is checked up front, so a missing registration fails here with
    /// ArgumentNullException rather than on first use.
    /// </summary>
    public SSORoleStore(IIdentityUnitOfWorkFactory identityUnitOfWorkFactory, ILookupNormalizer normaliser, IUserQueryFactory userQueryFactory)
    {
        ArgumentNullException.ThrowIfNull(identityUnitOfWorkFactory);
        ArgumentNullException.ThrowIfNull(normaliser);
        ArgumentNullException.ThrowIfNull(userQueryFactory);

        this.identityUnitOfWorkFactory = identityUnitOfWorkFactory;
        this.normaliser = normaliser;
        this.userQueryFactory = userQueryFactory;
    }

    public virtual async Task<ISSORole> CreateRole(ISSORole role)
    {
        ArgumentNullException.ThrowIfNull(role);
        // The blank check runs before trimming, so a name of only spaces is rejected, while "
        // Admin " passes and is stored as "Admin".
        if (string.IsNullOrWhiteSpace(role.Name))
        {
            throw new InvalidRoleNameException($"Invalid role name: {role.Name}");
        }

        using var uow = identityUnitOfWorkFactory.Create();

        role.Name = role.Name.Trim();

        // The duplicate check uses the trimmed name, so "Admin " is caught as a clash with an
        // existing "Admin".
        var roleWithSameName = await uow.RoleManager.FindByNameAsync(role.Name);
        if (roleWithSameName is not null)
        {
            throw new DuplicateRoleNameException($"A role with the name {role.Name} already exists");
        }

        // The caller supplies the Id, and NonEditable becomes Reserved, which later blocks update
        // and delete of this role.
        var identityRole = new GalviZaRole
        {
            Id = role.Id,
            Name = role.Name,
            Description = role.Description,
            Reserved = role.NonEditable
        };

        var result = await uow.RoleManager.CreateAsync(identityRole);
        if (!result.Succeeded)
        {
            throw new RoleCreateFailedException(result.Errors.ConvertToString());
        }

        // The role is read back after the commit so the returned object reflects the stored
        // values, not the caller's input.
        await uow.Commit();
        return IdentityStoreMappers.ToSSORole(await uow.RoleManager.FindByNameAsync(role.Name));
    }

    public virtual async Task DeleteRole(ISSORole role)
    {
        ArgumentNullException.ThrowIfNull(role);
        using var uow = identityUnitOfWorkFactory.Create();
        var identityRole = await uow.RoleManager.FindByIdLightWeightAsync(role.Id);

        if (identityRole is null)
        {
            throw new RoleNotFoundException("Cannot find role with Id: " + role.Id);
        }

        if (identityRole is not null)
        {
            // A reserved role is refused before DeleteAsync is called, so nothing changes and
            // Commit is never reached.
            if (identityRole.Reserved)
            {
                throw new ReservedRoleException("Cannot delete reserved role");
            }

            var result = await uow.RoleManager.DeleteAsync(identityRole);
            if (!result.Succeeded)
            {
                throw new RoleDeleteFailedException();
            }

            await uow.Commit();
        }
    }

    public virtual async Task<ISSORole> GetRoleById(string id)
    {
        // Both null and empty ids are reported as ArgumentNullException.
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException(nameof(id));
        }

        using var uow = identityUnitOfWorkFactory.Create();

        var identityRole = await uow.RoleManager.FindByIdAsync(id);

        if (identityRole is null)
        {
            throw new RoleNotFoundException("Cannot find role with Id: " + id);
        }

        var ssoRole = IdentityStoreMappers.ToSSORole(identityRole);
        // Claims are not part of the role entity as loaded here, so they are fetched separately
        // and attached to the mapped role.
        var claims = await uow.RoleManager.GetClaimsAsync(identityRole);
        ssoRole.Claims = claims.Select(x => IdentityStoreMappers.ToSSOClaim(x)).ToList();

        return ssoRole;
    }

    public virtual async Task<ISSORole> UpdateRole(ISSORole role)
    {
        ArgumentNullException.ThrowIfNull(role);
        using var uow = identityUnitOfWorkFactory.Create();
        var existingRole = await uow.RoleManager.FindByIdAsync(role.Id);

        if (existingRole is null)
        {
            throw new RoleNotFoundException("Role " + role.Id + " does not exist");
        }

        // The stamp read at load time is saved because the claim calls below operate on the same
        // role object; it is written back just before UpdateAsync so the update is checked against
        // the stamp the role was loaded with.
        var initialConcurrencyStamp = existingRole.ConcurrencyStamp;

        var existingClaims = await uow.RoleManager.GetClaimsAsync(existingRole);

        // The reserved check comes before any field is changed, so a refused update leaves the
        // loaded role untouched.
        if (existingRole.Reserved)
        {
            throw new ReservedRoleException("Cannot updated reserved role");
        }

        existingRole.Description = role.Description;

        role.Name = role.Name.Trim();
        // This is an ordinal, case-sensitive comparison, so renaming "admin" to "Admin" counts as
        // a change and runs the duplicate lookup.
        if (existingRole.Name != role.Name)
        {
            var roleWithSameName = await uow.RoleManager.FindByNameAsync(role.Name);
            if (roleWithSameName is not null)
            {
                throw new DuplicateRoleNameException("A role with name " + role.Name + " already exists");
            }

            existingRole.Name = role.Name;
        }

        // Claims are compared as (type, value) pairs. For example, existing {(perm, read), (perm,
        // write)} and requested {(perm, read), (perm, delete)} add (perm, delete), remove (perm,
        // write) and leave (perm, read) alone.
        var updatedClaims = role.Claims.ToGalviZaClaims(role.Id);

        var newClaims = updatedClaims.Where(updateClaim => existingClaims.All(y => y.Type != updateClaim.ClaimType || y.Value != updateClaim.ClaimValue))
            .Select(claim => claim.ToClaim()).ToList();

        var claimsToRemove = existingClaims.Where(updateClaim => updatedClaims.All(y => y.ClaimType != updateClaim.Type || y.ClaimValue != updateClaim.Value)).ToList();

        await uow.RoleManager.AddClaimsAsync(existingRole, newClaims);
        await uow.RoleManager.RemoveClaimsAsync(existingRole, claimsToRemove);
        existingRole.ConcurrencyStamp = initialConcurrencyStamp;

        var result = await uow.RoleManager.UpdateAsync(existingRole);
        if (!result.Succeeded)
        {
            throw new RoleUpdateFailedException(result.Errors.ConvertToString());
        }

        await uow.Commit();

        // The role is reloaded by its possibly new name after the commit, and its claims are
        // fetched again so the response shows the stored result.
        var identityRole = await uow.RoleManager.FindByNameAsync(role.Name);

        var response = IdentityStoreMappers.ToSSORole(identityRole);
        var updatedClaimList = await uow.RoleManager.GetClaimsAsync(identityRole);
        response.Claims = updatedClaimList.Select(x => IdentityStoreMappers.ToSSOClaim(x)).ToList();

        return response;
    }

    public virtual async Task<IEnumerable<ISSORole>> Get(RoleSearchFilter filter)
    {
        ArgumentNullException.ThrowIfNull(filter);
        using var uow = identityUnitOfWorkFactory.Create();

        IQueryable<GalviZaRole> query = uow.RoleManager.Roles;
        // Users are loaded when Fields is null or asks for user fields. An empty Fields list skips
        // them and also falls through to the full mapping at the end.
        if (filter.Fields is null || filter.Fields.Contains(RoleFields.RoleUsersFields))
        {
            query = query.Include(x => x.Users);
        }

        if (!string.IsNullOrWhiteSpace(filter.Name))
        {
            // This is a substring match on the normalised name, so a filter of "adm" matches
            // "Admin" and "SysAdmin" when the normaliser maps both sides the same way.
            query = query.Where(x => x.NormalizedName.Contains(normaliser.NormalizeName(filter.Name)));
        }

        if (filter.Ordering?.Any() ?? false)
        {
            // The whole ordering list is validated before any of it is applied. The first entry
            // starts the ordered query and each later entry is applied on top of the result, in
            // list order.
            if (!filter.Ordering.Validate())
            {
                throw new ValidationException("Invalid Ordering Received");
            }

            var orderByQuery = query.ApplyOrdering(filter.Ordering.First());
            foreach (var orderBy in filter.Ordering.Skip(1))
            {
                orderByQuery = orderByQuery.ApplyOrdering(orderBy);
            }

            query = orderByQuery;
        }

        var identityRoles = await query.ToListAsync();

        if (filter.Fields?.Any() ?? false)
        {
            // Only the requested fields are filled and the rest are left null. NonEditable is
            // always copied so callers can still tell reserved roles apart.
            return identityRoles.Select(role => new SSORole
            {
                Id = filter.Fields.Contains(RoleFields.Id) ? role.Id : null,
                Name = filter.Fields.Contains(RoleFields.RoleName) ? role.Name : null,
                Description = filter.Fields.Contains(RoleFields.RoleDescription) ? role.Description : null,
                NonEditable = role.Reserved
            });
        }

        return identityRoles.Select(galviZaRole => IdentityStoreMappers.ToSSORole(galviZaRole));
    }

    public virtual async Task AddUsersToRole(ISSORole role, IEnumerable<ISSOUser> users)
    {
        ArgumentNullException.ThrowIfNull(role);
        ArgumentNullException.ThrowIfNull(users);

        using var uow = identityUnitOfWorkFactory.Create();

        var identityRole = await uow.RoleManager.FindByIdWithUsersAsync(role.Id);
        if (identityRole == null)
        {
            throw new RoleNotFoundException($"Role with Id '{role.Id}' does not exist.");
        }

        // This starts as a reference to the role's own collection, so the new links are appended
        // directly to it.
        var usersInRole = identityRole.Users;

        foreach (var user in users)
        {
            usersInRole.Add(new GalviZaUserRole
            {
                RoleId = identityRole.Id,
                UserId = user.Id
            });
        }

        // ToList creates a separate list, which is why clearing the role's collection next does
        // not also empty the list being copied back. Example: existing u1 with input u1 and u2
        // gives u1, u1, u2, which becomes u1, u2.
        usersInRole = usersInRole.DistinctBy(userRole => (userRole.RoleId, userRole.UserId)).ToList();

        identityRole.Users.Clear();

        foreach (var userRole in usersInRole)
        {
            identityRole.Users.Add(userRole);
        }

        var result = await uow.RoleManager.UpdateAsync(identityRole);
        if (!result.Succeeded)
        {
            throw new RoleUpdateFailedException(result.Errors.ConvertToString());
        }

        await uow.Commit();
    }

    public virtual async Task RemoveUsersFromRole(ISSORole role, IEnumerable<ISSOUser> users)
    {
        ArgumentNullException.ThrowIfNull(role);
        ArgumentNullException.ThrowIfNull(users);

        using var uow = identityUnitOfWorkFactory.Create();

        var identityRole = await uow.RoleManager.FindByIdWithUsersAsync(role.Id);
        if (identityRole == null)
        {
            throw new RoleNotFoundException($"Role with Id '{role.Id}' does not exist.");
        }

        // The user ids are not materialised here, so the users sequence is enumerated again for
        // each link tested.
        var userIds = users.Select(user => user.Id);

        // The matches are copied to a list before removal so the collection is not changed while
        // it is being enumerated.
        foreach (var userToRemove in identityRole.Users.Where(userRole => userIds.Contains(userRole.UserId)).ToList())
        {
            identityRole.Users.Remove(userToRemove);
        }

        var result = await uow.RoleManager.UpdateAsync(identityRole);
        if (!result.Succeeded)
        {
            throw new RoleUpdateFailedException(result.Errors.ConvertToString());
        }

        await uow.Commit();
    }

    public virtual async Task AddUserToRoles(ISSOUser user, IEnumerable<string> roles)
    {
        ArgumentNullException.ThrowIfNull(user);
        ArgumentNullException.ThrowIfNull(roles);
        // An empty role list is reported as ArgumentNullException, the same exception used for a
        // null list.
        if (!roles.ToList().Any())
        {
            throw new ArgumentNullException(nameof(roles));
        }

        using var uow = identityUnitOfWorkFactory.Create();

        // The names are normalised before matching because found roles are compared on
        // NormalizedName. The same sequence is used again to work out which names were not found.
        var normalizedRoleNames = roles.Select(roleName => normaliser.NormalizeName(roleName));

        List<GalviZaRole> foundRoles = await uow.RoleManager.Roles.Where(role => normalizedRoleNames.Any(normalizedRoleName => normalizedRoleName == role.NormalizedName)).Include(role => role.Users).ToListAsync();

        var rolesNotFound = normalizedRoleNames.Where(roleName => foundRoles.All(foundRole => foundRole.NormalizedName != roleName)).ToList();

        // Every requested role must exist before any link is added. The message lists the
        // normalised names that could not be matched.
        if (rolesNotFound.Count != 0)
        {
            throw new RoleNotFoundException("Missing Roles's: [" + string.Join(",", rolesNotFound) + "]");
        }

        foreach (var foundRole in foundRoles)
        {
            var users = foundRole.Users;
            users.Add(new GalviZaUserRole
            {
                UserId = user.Id,
                RoleId = foundRole.Id
            });
            // Each role is updated on its own. A failed update throws before Commit, even if
            // earlier roles in the loop were updated successfully.
            var result = await uow.RoleManager.UpdateAsync(foundRole);

            if (!result.Succeeded)
            {
                throw new AddUserToRolesFailureException(result.Errors.ConvertToString());
            }
        }

        await uow.Commit();
    }

    public virtual async Task RemoveUserFromRoles(ISSOUser user, IEnumerable<string> roles)
    {
        ArgumentNullException.ThrowIfNull(user);
        ArgumentNullException.ThrowIfNull(roles);

        // There is no empty-list check here: an empty list finds no roles, reports none missing
        // and commits with no changes.
        var normalizedRoleNames = roles.Select(roleName => normaliser.NormalizeName(roleName));

        using var uow = identityUnitOfWorkFactory.Create();

        var rolesToUpdate = uow.RoleManager.Roles.Where(role => normalizedRoleNames.Contains(role.NormalizedName)).Include(role => role.Users).ToList();

        var missingRoles = normalizedRoleNames.Where(roleName => rolesToUpdate.All(foundRole => foundRole.NormalizedName != roleName));

        if (missingRoles.Any())
        {
            throw new RoleNotFoundException($"MissingId's {string.Join(",", missingRoles)}");
        }

        foreach (var roleToUpdate in rolesToUpdate)
        {
            // Roles the user does not belong to are skipped, and no UpdateAsync call is made for
            // them.
            var userRole = roleToUpdate.Users.FirstOrDefault(userRole => userRole.UserId == user.Id);
            if (userRole is not null)
            {
                roleToUpdate.Users.Remove(userRole);
                var result = await uow.RoleManager.UpdateAsync(roleToUpdate);

                if (!result.Succeeded)
                {
                    throw new RemoveUserFromRolesFailureException(result.Errors.ConvertToString());
                }
            }
        }

        await uow.Commit();
    }

    public virtual async Task AddAndRemoveUsers(ISSORole role, IEnumerable<string> usersToAdd, IEnumerable<string> usersToRemove)
    {
        ArgumentNullException.ThrowIfNull(role);
        ArgumentNullException.ThrowIfNull(usersToAdd);
        ArgumentNullException.ThrowIfNull(usersToRemove);

        using var uow = identityUnitOfWorkFactory.Create();

        // All adds are listed before all removes, so they are applied in that order to the role's
        // collection in memory. A single UpdateAsync call then saves the combined result.
        var combinedUsers = usersToAdd.Select(userToAddId => new AddOrRemoveUser
        {
            Subject = userToAddId,
            AddOrRemove = RemoveOrAddFromRole.Add
        }).ToList();

        combinedUsers.AddRange(usersToRemove.Select(userToRemoveId => new AddOrRemoveUser
        {
            Subject = userToRemoveId,
            AddOrRemove = RemoveOrAddFromRole.Remove
        }));

        var role_ = await uow.RoleManager.FindByIdWithUsersAsync(role.Id);
        if (role_ is null)
        {
            // Unlike the other lookups, the exception message here is only the role id.
            throw new RoleNotFoundException(role.Id);
        }

        foreach (var user in combinedUsers)
        {
            AttachAndDetachUserRoles(user, role_);
        }

        var result = await uow.RoleManager.UpdateAsync(role_);
        if (!result.Succeeded)
        {
            throw new RoleUpdateFailedException(result.Errors.ConvertToString());
        }

        await uow.Commit();
    }

    public virtual async Task<FindUsersResult> GetUsersByRole(string roleId, IPagination pagination, string? query)
    {
        if (string.IsNullOrEmpty(roleId))
        {
            throw new ArgumentNullException(nameof(roleId));
        }

        ArgumentNullException.ThrowIfNull(pagination);
        var userByRoleQuery = userQueryFactory.GetByRoleCreate();

        // A fixed user state is passed, so callers of this method cannot choose it.
        var usersState = new UserState(true, false, false);

        var paginationUse = pagination as BusinessLogic.Shared.Models.Pagination;

        using var uow = identityUnitOfWorkFactory.Create();

        // The search text is normalised before it reaches the query, so it is matched in the same
        // form as stored normalised values.
        var (users, match) = await userByRoleQuery.GetUsers(roleId, normaliser.NormalizeName(query), usersState, paginationUse);
        return new FindUsersResult(users.Select(user => user.ToSSOUser()), match);
    }

    public virtual async Task<IEnumerable<ISSORole>> FindRolesByUser(ISSOUser user)
    {
        ArgumentNullException.ThrowIfNull(user);

        using var uow = identityUnitOfWorkFactory.Create();

        // The match runs over each role's user links and the mapping happens inside the query.
        // Only roles that contain a link with this user's Id are returned.
        var roles = await uow.RoleManager.Roles
            .Where(x => x.Users.Any(u => u.UserId == user.Id))
            .Select(galviZaRole => galviZaRole.ToSSORole())
            .ToListAsync();
        return roles;
    }

    public virtual async Task<FindUsersWithRoleStatusResult> FindUsersWithRoleStatus(string roleId, string? searchTerm, UserState userState, IPagination pagination)
    {
        ArgumentNullException.ThrowIfNull(roleId);
        ArgumentNullException.ThrowIfNull(userState);
        ArgumentNullException.ThrowIfNull(pagination);

        var userWithRoleStatusQuery = userQueryFactory.CreateGetUserIsInRole();

        var paginationImpl = pagination as BusinessLogic.Shared.Models.Pagination;

        var (users, usersInRole, count) = await userWithRoleStatusQuery.GetUsers(roleId, searchTerm, userState, paginationImpl);

        // Each returned user is paired with a flag that is true when its Id appears in the set of
        // users in the role. The count from the query is passed through unchanged.
        return new FindUsersWithRoleStatusResult(users.Select(idxUser =>
            new UserWithRoleStatus(idxUser.ToSSOUser(), usersInRole.Contains(idxUser.Id))), count);
    }

    /// <summary>
    /// This changes only the in-memory collection of the role; the caller saves the result with
    /// UpdateAsync and Commit.
    /// </summary>
    private void AttachAndDetachUserRoles(AddOrRemoveUser user, GalviZaRole role)
    {
        if (user.AddOrRemove == RemoveOrAddFromRole.Remove)
        {
            // Remove affects the first link found for the subject. An add takes effect when this
            // is called, so an id that is both added and removed has one of its links removed
            // again.
            var existingRole = role.Users.FirstOrDefault(userRole => userRole.UserId == user.Subject);
            role.Users.Remove(existingRole);
        }
        else if (user.AddOrRemove == RemoveOrAddFromRole.Add)
        {
            var galviZaUserRole = new GalviZaUserRole
            {
                RoleId = role.Id,
                UserId = user.Subject
            };
            role.Users.Add(galviZaUserRole);
        }
    }
}
