/*
 * Exposes user-management operations to MCP clients as server tools. Each public method is a thin
 * wrapper: it hands a lambda that calls the injected IUsersMcpToolInternal to the inherited
 * ExecuteMcpTool and returns that Task<IActionResult> unchanged. The methods hold no logic or
 * state of their own beyond the shared service reference, and need no call order. The tool
 * attributes describe each operation to the client; the hosting environment's subclasses add a
 * CreateUser tool.
 */
using GalviZa.Manager.BusinessLogic.MCP.Dtos;
using GalviZa.Manager.UI.MCP.Tools.Internal;
using Microsoft.AspNetCore.Mvc;
using ModelContextProtocol.Server;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace GalviZa.Manager.UI.MCP.Tools;

/// <summary>
/// The MCP server library finds tool classes by this attribute, so subclasses carry it too and
/// expose every tool declared here plus their own.
/// </summary>
[McpServerToolType]
public class BaseUsersMcpTools : BaseMcpTools
{
    /// <summary>
    /// Protected so the Dev and Production subclasses can reach the same service in their
    /// CreateUser tools; it is set once in the constructor and never reassigned here.
    /// </summary>
    protected IUsersMcpToolInternal usersToolInternal;

    public BaseUsersMcpTools(IUsersMcpToolInternal usersToolInternal)
    {
        // A null service is rejected at construction, so every tool body can dereference the field
        // without a check.
        this.usersToolInternal = usersToolInternal ?? throw new System.ArgumentNullException(nameof(usersToolInternal));
    }

    /// <summary>
    /// Parameters after subject default to null, so a client that omits a field sends null while an
    /// empty string is passed through as-is. The internal UpdateUser gets a trailing null as its
    /// sixth argument.
    /// </summary>
    [McpServerTool(Title = "Update user information", Idempotent = true, Destructive = true), Description(@"Only pass the values that you want to update for the user specified by the id (subject)." +
        "To remove username, email, first name or last name, pass an empty string as value.")]
    public Task<IActionResult> UpdateUser([Description("User id")] string subject, [Description("Username")] string username = null,
        [Description("Email")] string email = null, [Description("First name")] string firstName = null, [Description("Last name")] string lastName = null)
    {
        return ExecuteMcpTool(() => { return usersToolInternal.UpdateUser(subject, username, email, firstName, lastName, null); });
    }

    /// <summary>
    /// Role names arrive as a list of names, not ids, and the whole list is forwarded in one call.
    /// </summary>
    [McpServerTool(Title = "Add roles to user", Destructive = true), Description("Add roles to the user")]
    public Task<IActionResult> AddRolesToUser([Description("User id")] string subject, [Description("Roles by Name")] List<string> roles)
    {
        return ExecuteMcpTool(() => { return usersToolInternal.AddRoles(subject, roles); });
    }

    /// <summary>
    /// Forwards to DeleteRoles with the same subject-and-names shape as AddRolesToUser.
    /// </summary>
    [McpServerTool(Title = "Remove roles from user", Destructive = true), Description("Remove roles from the user")]
    public Task<IActionResult> RemoveRolesFromUser([Description("User id")] string subject, [Description("Roles by Name")] List<string> roles)
    {
        return ExecuteMcpTool(() => { return usersToolInternal.DeleteRoles(subject, roles); });
    }

    /// <summary>
    /// Despite the plural method name, each call carries a single ClaimMcpDto.
    /// </summary>
    [McpServerTool(Title = "Add claim to user", Destructive = true), Description("Add claims to the user")]
    public Task<IActionResult> AddClaimsToUser([Description("User id")] string subject, [Description("Claim to add")] ClaimMcpDto claim)
    {
        return ExecuteMcpTool(() => { return usersToolInternal.AddClaim(subject, claim); });
    }

    [McpServerTool(Title = "Remove claim from user", Destructive = true), Description("Remove claims from the user")]
    public Task<IActionResult> RemoveClaimsFromUser([Description("User id")] string subject, [Description("Claim to remove")] ClaimMcpDto claim)
    {
        return ExecuteMcpTool(() => { return usersToolInternal.DeleteClaim(subject, claim); });
    }

    /// <summary>
    /// Marked Idempotent, so clients may treat repeating it on the same subject as harmless.
    /// </summary>
    [McpServerTool(Title = "Delete user", Idempotent = true, Destructive = true), Description("Soft delete the user")]
    public Task<IActionResult> DeleteUser([Description("User id")] string subject)
    {
        return ExecuteMcpTool(() => { return usersToolInternal.DeleteUser(subject); });
    }

    [McpServerTool(Title = "Block user", Idempotent = true), Description("Marks the user as blocked")]
    public Task<IActionResult> BlockUser([Description("User id")] string subject)
    {
        // Reuses the internal UpdateUser with only the named blocked argument, so the other
        // profile fields keep that method's defaults. UnblockUser below differs only in passing
        // false.
        return ExecuteMcpTool(() => { return usersToolInternal.UpdateUser(subject, blocked: true); });
    }

    [McpServerTool(Title = "Unblock user", Idempotent = true), Description("Unmarks the user as blocked")]
    public Task<IActionResult> UnblockUser([Description("User id")] string subject)
    {
        return ExecuteMcpTool(() => { return usersToolInternal.UpdateUser(subject, blocked: false); });
    }

    [McpServerTool(Title = "Get user by id (subject)", ReadOnly = true),
     Description("Get the user by exact database id (also called 'subject')")]
    public Task<IActionResult> GetUserById([Description("User id (also called 'subject')")] string subject)
    {
        // The second argument is fixed to false, so clients cannot change it through this tool.
        return ExecuteMcpTool(() => { return usersToolInternal.GetUserByIdentifier(subject, false); });
    }

    [McpServerTool(Title = "Get users", ReadOnly = true), Description(
        "Gets a detailed list of users by username, full name or email. " +
        "Use this as the main tool for searching users in the system.")]
    public Task<IActionResult> GetUsers([Description("Number of page")] int page = 1, [Description("Amount of users per page")] int pageSize = 25,
        [Description("Filters by partial match of username, email or full name")] string query = null, [Description("Show active users")] bool active = true,
        [Description("Show blocked users")] bool blocked = false, [Description("Show deleted users")] bool deleted = false,
        [Description("Search on the claim values of users")] bool searchOnClaimValue = false, [Description("Return also users' claims")] bool includeClaims = false)
    {
        // Argument order differs from the tool signature: query moves from fifth place to after
        // the three status flags. Reordering either list can silently swap values of the same
        // type. For example, page=2, pageSize=10, query "ann" and default flags forward as Get(2,
        // 10, true, false, false, "ann", false, false).
        return ExecuteMcpTool(() => { return usersToolInternal.Get(page, pageSize, active, blocked, deleted, query, searchOnClaimValue, includeClaims); });
    }

    [McpServerTool(Title = "Get users by role", ReadOnly = true), Description("Get users that have the specified role by id or name")]
    public Task<IActionResult> GetUsersByRole([Description("Role id or name")] string roleIdOrName,
        [Description("If true, the roleIdOrName is the role name, if false, it's the id")] bool byRoleName = false, [Description("Number of page")] int page = 1,
        [Description("Amount of users per page")] int pageSize = 25,
        [Description("Filters by partial match of username, email or full name")] string query = null, [Description("Show active users")] bool active = true,
        [Description("Show blocked users")] bool blocked = false, [Description("Show deleted users")] bool deleted = false,
        [Description("Return also users' claims")] bool includeClaims = false)
    {
        // Works like GetUsers, but adds roleIdOrName and byRoleName ahead of paging and has no
        // searchOnClaimValue option. byRoleName=false means roleIdOrName is read as an id.
        return ExecuteMcpTool(() => { return usersToolInternal.GetUsersByRole(roleIdOrName, byRoleName, page, pageSize, active, blocked, deleted, query, includeClaims); });
    }

    [McpServerTool(Title = "Get user apps", ReadOnly = true), Description("Get user applications where has given consent or is logged in")]
    public Task<IActionResult> GetUserApps([Description("User id (subject)")] string subject)
    {
        return ExecuteMcpTool(() => { return usersToolInternal.GetUserApps(subject); });
    }

    [McpServerTool(Title = "Get external logins", ReadOnly = true), Description("Get the external login providers linked to the user")]
    public Task<IActionResult> GetExternalLogins([Description("User id (subject)")] string subject)
    {
        return ExecuteMcpTool(() => { return usersToolInternal.GetExternalLogins(subject); });
    }

    [McpServerTool(Title = "Revoke all user grants", Destructive = true), Description("Revokes all consents and tokens the user has given to applications")]
    public Task<IActionResult> RevokeAllUserGrants([Description("User id (subject)")] string subject)
    {
        // Takes only the subject, so it applies across all of the user's applications;
        // RevokeUserGrantToClient narrows it to one clientId.
        return ExecuteMcpTool(() => { return usersToolInternal.RevokeAllUserGrants(subject); });
    }

    [McpServerTool(Title = "Revoke user grant to client", Destructive = true), Description("Revokes all consents and tokens the user has given to a specific application")]
    public Task<IActionResult> RevokeUserGrantToClient([Description("User id (subject)")] string subject, [Description("Client id of the application")] string clientId)
    {
        return ExecuteMcpTool(() => { return usersToolInternal.RevokeUserGrantToClient(subject, clientId); });
    }

    [McpServerTool(Title = "Reset User Password", Destructive = true), Description("Triggers the reset password flow for the user through the webhook")]
    public Task<IActionResult> ResetUserPassword([Description("User id (subject)")] string subject)
    {
        // Marked Destructive, although the tool itself only forwards the subject; the reset flow
        // is triggered elsewhere.
        return ExecuteMcpTool(() => { return usersToolInternal.ResetPassword(subject); });
    }

    [McpServerTool(Title = "Reset User MFA", Destructive = true), Description("Triggers the reset MFA flow for the user through the webhook")]
    public Task<IActionResult> ResetUserMfa([Description("User id (subject)")] string subject)
    {
        return ExecuteMcpTool(() => { return usersToolInternal.ResetMfa(subject); });
    }
}
