/*
 * Manages roles, their user memberships and their claims through a role store that the factory
 * creates once in the constructor. Before each write, service roles and users are converted to
 * store models with the lookup normalizer, and store results are mapped back to service models.
 * Claim changes follow a read-modify-write pattern: the role is reloaded by Id, its claim list is
 * changed in memory, and the whole role is saved through UpdateRole. Added or edited claims are
 * checked by the claim type service before they are saved.
 */
using GalviZa.Manager.BusinessLogic.Entities.Identity;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Mappers;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Cydetra.CustomIdentity.Exceptions;
using Cydetra.CustomIdentity.Interfaces;
using Cydetra.CustomIdentity.Models;
using System.Security.Claims;

namespace GalviZa.Manager.BusinessLogic.Logic.Services;

public class RoleService : IRoleService
{        
    private readonly ISSORoleStore roleStore;
    private readonly ILookupNormalizer normalizer;
    private readonly ILogger<RoleService> logger;
    private readonly IClaimTypeService claimTypeService;

    /// <summary>
    /// The store is created here once and reused by every method, so all calls on one instance
    /// share the same role store.
    /// </summary>
    public RoleService(ISSOStoreFactory storeFactory, ILookupNormalizer normalizer, ILogger<RoleService> logger, IClaimTypeService claimTypeService)
    {
        ArgumentNullException.ThrowIfNull(storeFactory, nameof(storeFactory));
        ArgumentNullException.ThrowIfNull(logger, nameof(logger));
        this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        this.logger = logger;
        this.claimTypeService = claimTypeService ?? throw new ArgumentNullException(nameof(claimTypeService));
        roleStore = storeFactory.CreateRoleStore();
    }

    public async Task<Role> Create(Role role)
    {
        ArgumentNullException.ThrowIfNull(role, nameof(role));
        // The store's returned role is mapped back, so the caller gets what the store saved rather
        // than the input object.
        var newRole = await roleStore.CreateRole(role.ToSSORole(normalizer));
        return newRole.ToService();
    }
       
    public async Task Delete(Role role)
    {
        ArgumentNullException.ThrowIfNull(role, nameof(role));
        await roleStore.DeleteRole(role.ToSSORole(normalizer));
    }

    public async Task<IList<Role>> Get(string name = null, IList<RoleOrderBy> ordering = null, IList<RoleFields> fields = null)
    {        
        // Null ordering and field lists become empty lists, so the search filter always receives
        // lists; a null name is passed through unchanged.
        ordering ??= new List<RoleOrderBy>();
        fields ??= new List<RoleFields>();
        return (await roleStore.Get(new RoleSearchFilter(name, ordering, fields))).Select(role => role.ToService()).ToList();
    }

    public async Task<RoleWithClaims> GetById(string id)
    {
        // Empty or whitespace Ids are rejected before any store call.
        if (string.IsNullOrWhiteSpace(id)) throw new ArgumentException("Value cannot be null or whitespace.", nameof(id));
        return (await roleStore.GetRoleById(id)).ToServiceWithClaims();
    }

    public async Task<Role> Update(Role role)
    {
        ArgumentNullException.ThrowIfNull(role, nameof(role));
        var newRole = await roleStore.UpdateRole(role.ToSSORole(normalizer));
        return newRole.ToService();
    }
        
    public async Task AddAndRemoveUsers(Role role, IList<AddOrRemoveUser> users)
    {
        ArgumentNullException.ThrowIfNull(role, nameof(role));
        ArgumentNullException.ThrowIfNull(users, nameof(users));
        var existingRole = await roleStore.GetRoleById(role.Id);
        // The requests are split by AddOrRemove into two lazy subject sequences, e.g. [u1 Add, u2
        // Remove, u3 Add] gives adds u1, u3 and removes u2; only subjects are passed, not whole
        // users.
        await roleStore.AddAndRemoveUsers(existingRole, users.Where(user => user.AddOrRemove == RemoveOrAddFromRole.Add).Select(user => user.Subject), users.Where(user => user.AddOrRemove == RemoveOrAddFromRole.Remove).Select(user => user.Subject) );
    }

    public async Task AddUsers(Role role, IList<User> users)
    {
        ArgumentNullException.ThrowIfNull(role, nameof(role));
        ArgumentNullException.ThrowIfNull(users, nameof(users));
        // Each user is converted whole with ToBaseSSOUser, unlike AddAndRemoveUsers, which passes
        // only subject strings.
        await roleStore.AddUsersToRole(role.ToSSORole(normalizer), users.Select(user => user.ToBaseSSOUser(normalizer)));
    }

    public async Task RemoveUsers(Role role, IList<User> users)
    {
        ArgumentNullException.ThrowIfNull(role, nameof(role));
        ArgumentNullException.ThrowIfNull(users, nameof(users));
        await roleStore.RemoveUsersFromRole(role.ToSSORole(normalizer), users.Select(user => user.ToBaseSSOUser(normalizer)));
    }

    public async Task<PagedResult<User>> GetUsersByRole(string id, Pagination pagination, string query)
    {
        // Only id and pagination are checked; a null query is passed to the store as is.
        ArgumentNullException.ThrowIfNull(id, nameof(id));
        ArgumentNullException.ThrowIfNull(pagination, nameof(pagination));
        var users = await roleStore.GetUsersByRole(id, pagination, query);
        // TotalCount is the store's overall total, not the size of this page, and Results is a
        // deferred Select that runs ToService again each time it is enumerated.
        var pagedUsers = new PagedResult<User>(pagination)
        {
            TotalCount = users.TotalUsers,
            Results = users.Results.Select(x => x.ToService()),
            IsSorted = true
        };
        return pagedUsers;
    }

    public async Task<Role> AddClaim(Role role, Claim claim)
    {
        ArgumentNullException.ThrowIfNull(role, nameof(role));
        ArgumentNullException.ThrowIfNull(claim, nameof(claim));
        ArgumentException.ThrowIfNullOrWhiteSpace(claim.Type, nameof(claim.Type));
        ArgumentException.ThrowIfNullOrWhiteSpace(claim.Value, nameof(claim.Value));
        // An unknown role Id throws before validation, so no claim type check runs for missing
        // roles.
        var dbRole = await roleStore.GetRoleById(role.Id) ?? throw new RoleNotFoundException("Role not found with Id " + role.Id);
            
        // Validation runs before the duplicate check, so re-adding a claim that is already present
        // must still pass validation.
        await claimTypeService.ValidateClaims(new List<Claim> { claim });
            
        // Matching compares both type and value with ordinal string equality; a null claim list
        // counts as no match, and a match returns the stored role without saving.
        if (dbRole.Claims?.Any(x => x.ClaimType == claim.Type && x.ClaimValue == claim.Value) ?? false)
        {
            // Just swallow it, if it already exists, we don't care at this stage
            return dbRole.ToService();
        }
            
        // The list is created on first use so a role with no claims can receive one.
        dbRole.Claims ??= new List<Cydetra.CustomIdentity.Interfaces.ISSOClaim>();
        dbRole.Claims.Add(claim.ToSSOClaim());
        var updatedRole = await roleStore.UpdateRole(dbRole);

        return updatedRole.ToService();
    }

    public async Task<Role> DeleteClaim(Role role, Claim claim)
    {
        ArgumentNullException.ThrowIfNull(role, nameof(role));
        ArgumentNullException.ThrowIfNull(claim, nameof(claim));
        var dbRole = await roleStore.GetRoleById(role.Id) ?? throw new RoleNotFoundException("Role not found with Id " + role.Id);
        // Unlike AddClaim, the claim's type and value are not checked for whitespace, and a
        // missing claim is a no-op rather than an error.
        if (dbRole.Claims == null || !dbRole.Claims.Any(x => x.ClaimType == claim.Type && x.ClaimValue == claim.Value))
        {
            // Just swallow it, if it doesn't exist, we don't care at this stage
            return dbRole.ToService();
        }

        // SingleOrDefault throws InvalidOperationException if the stored list holds the same type
        // and value pair more than once.
        dbRole.Claims.Remove(dbRole.Claims.SingleOrDefault(dbClaim => dbClaim.ClaimType == claim.Type && dbClaim.ClaimValue == claim.Value));
        var updatedRole = await roleStore.UpdateRole(dbRole);

        return updatedRole.ToService();
    }

    public async Task<Role> EditClaim(Role role, Claim oldClaim, Claim newClaim)
    {
        ArgumentNullException.ThrowIfNull(role, nameof(role));
        ArgumentNullException.ThrowIfNull(oldClaim, nameof(oldClaim));
        ArgumentNullException.ThrowIfNull(newClaim, nameof(newClaim));
        ArgumentException.ThrowIfNullOrWhiteSpace(newClaim.Type, nameof(newClaim.Type));
        ArgumentException.ThrowIfNullOrWhiteSpace(newClaim.Value, nameof(newClaim.Value));
        var dbRole = await roleStore.GetRoleById(role.Id) ?? throw new RoleNotFoundException("Role not found with Id " + role.Id);
        if (dbRole.Claims == null || !dbRole.Claims.Any(x => x.ClaimType == oldClaim.Type && x.ClaimValue == oldClaim.Value))
        {
            // Unlike DeleteClaim, a missing old claim is an error, reported before the new claim
            // is validated.
            throw new ClaimTypeNotFoundException($"Claim not found with Type {oldClaim.Type} and Value {oldClaim.Value} in Role {role.Id}");
        }
            
        // The in-memory list is changed only after validation, so a rejected new claim leaves the
        // role untouched; the removal and the addition are then saved in one UpdateRole call.
        await claimTypeService.ValidateClaims(new List<Claim> { newClaim });
        dbRole.Claims.Remove(dbRole.Claims.SingleOrDefault(dbClaim => dbClaim.ClaimType == oldClaim.Type && dbClaim.ClaimValue == oldClaim.Value));
        dbRole.Claims.Add(newClaim.ToSSOClaim());

        var updatedRole = await roleStore.UpdateRole(dbRole);

        return updatedRole.ToService();
    }
}
