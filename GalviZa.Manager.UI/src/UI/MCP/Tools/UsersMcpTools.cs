using GalviZa.Manager.BusinessLogic.MCP.Dtos;
using GalviZa.Manager.UI.MCP.Tools.Internal;
using Microsoft.AspNetCore.Mvc;
using ModelContextProtocol.Server;
using System.ComponentModel;

namespace GalviZa.Manager.UI.MCP.Tools;

/// <summary>
/// Every tool here forwards to the injected internal service through ExecuteMcpTool, so argument
/// handling and business rules live in that service, not in this class. Tool descriptions and
/// titles are what the assistant sees when choosing a tool, so changing them changes which tool
/// gets called.
/// </summary>
[McpServerToolType]
public class UsersMcpTools : BaseMcpTools
{
    /// <summary>
    /// Set only by the constructor and never null afterwards; the tool methods rely on that and do
    /// not check it before use.
    /// </summary>
    protected IUsersMcpToolInternal usersToolInternal;

    /// <summary>
    /// Rejects a null service up front so a misconfigured container fails when the tool type is
    /// built rather than on the first tool call.
    /// </summary>
    public UsersMcpTools(IUsersMcpToolInternal usersToolInternal)
    {
        // Throwing here means every tool method can dereference usersToolInternal without a guard.
        this.usersToolInternal = usersToolInternal ?? throw new ArgumentNullException(nameof(usersToolInternal));
    }

    #region Post
    /// <summary>
    /// Create a new user
    /// </summary>
    /// <returns>A user</returns>
    [McpServerTool(Title = "Create user"), Description("Create a new user")]
    public Task<IActionResult> CreateUser(
        [Description("Username")] string username,
        [Description("First name")] string firstName,
        [Description("Last name")] string lastName,
        [Description("Email")] string? email = null,
        [Description("Claims")] List<ClaimMcpDto>? claims = null
        )
        => ExecuteMcpTool(
            () => usersToolInternal.CreateUser(
                username: username,
                email: email,
                firstName: firstName,
                lastName: lastName,
                roles: new List<string>(),
                claims: claims
            )
        );

    #endregion

    #region Put
    /// <summary>
    /// Update user information (subject, username and email)
    /// </summary>
    /// <returns>A user</returns>
    [McpServerTool(
        Title = "Update user information",
        Idempotent = true
        ),
    Description("Only pass the values that you want to update for the user specified by the id (subject)." +
        "To remove username, email, first name or last name, pass an empty string as value.")
    ]
    public Task<IActionResult> UpdateUser(
            [Description("User id")] string subject,
            [Description("Username")] string? username = null,
            [Description("Email")] string? email = null,
            [Description("First name")] string? firstName = null,
            [Description("Last name")] string? lastName = null
        )
        => ExecuteMcpTool(
            () => usersToolInternal.UpdateUser(
                subject: subject,
                username: username,
                email: email,
                firstName: firstName,
                lastName: lastName,
                blocked: null
            )
        );

    /// <summary>
    /// Add roles to the user (must all exist, will not create them on the fly)
    /// </summary>
    /// <returns>A user</returns>
    [McpServerTool(
         Title = "Add roles to user",
         Idempotent = true
         ),
         Description("Add roles to the user")
         ]
    public Task<IActionResult> AddRolesToUser(
            [Description("User id")] string subject,
            [Description("Roles by Name")] List<string> roles
        )
        => ExecuteMcpTool(
            () => usersToolInternal.AddRoles(
                subject: subject,
                roles: roles
            )
        );

    /// <summary>
    /// Remove roles to the user
    /// </summary>
    /// <returns>A user</returns>
    [McpServerTool(
         Title = "Remove roles from user",
         Destructive = true
         ),
         Description("Remove roles from the user")
         ]
    public Task<IActionResult> RemoveRolesFromUser(
            [Description("User id")] string subject,
            [Description("Roles by Name")] List<string> roles
        )
        => ExecuteMcpTool(
            () => usersToolInternal.DeleteRoles(
                subject: subject,
                roles: roles
            )
        );

    /// <summary>
    /// Add claims to the user
    /// </summary>
    /// <returns>A user</returns>
    [McpServerTool(
         Title = "Add claim to user",
         Idempotent = true
         ),
         Description("Add claims to the user")
         ]
    public Task<IActionResult> AddClaimsToUser(
            [Description("User id")] string subject,
            [Description("Claim to add")] ClaimMcpDto claim
        )
        => ExecuteMcpTool(
            () => usersToolInternal.AddClaim(
                subject: subject,
                claim: claim
            )
        );

    /// <summary>
    /// Remove claims to the user
    /// </summary>
    /// <returns>A user</returns>
    [McpServerTool(
         Title = "Remove claim from user",
         Destructive = true
         ),
         Description("Remove claims from the user")
         ]
    public Task<IActionResult> RemoveClaimsFromUser(
            [Description("User id")] string subject,
             [Description("Claim to remove")] ClaimMcpDto claim
        )
        => ExecuteMcpTool(
            () => usersToolInternal.DeleteClaim(
                subject: subject,
                claim: claim
            )
        );

    /// <summary>
    /// Soft delete the user (blocked becomes true, username and email are removed, removes all roles and claims, deletes all active grants individually)
    /// </summary>
    /// <param name="subject">User id</param>
    /// <returns>A user</returns>
    [McpServerTool(
         Title = "Delete user",
         Destructive = true
         ),
         Description("Soft delete the user")
    ]
    public Task<IActionResult> DeleteUser([Description("User id")] string subject)
        => ExecuteMcpTool(
            () => usersToolInternal.DeleteUser(subject)
        );

    /// <summary>
    /// Marks the user as blocked
    /// </summary>
    /// <returns>A user</returns>
    [McpServerTool(
         Title = "Block user",
         Idempotent = true
         ),
         Description("Marks the user as blocked")
    ]
    public Task<IActionResult> BlockUser([Description("User id")] string subject)
        => ExecuteMcpTool(
            () => usersToolInternal.UpdateUser(
                subject: subject,
                username: null,
                email: null,
                firstName: null,
                lastName: null,
                blocked: true
            )
        );

    /// <summary>
    /// Unmarks the user as blocked
    /// </summary>
    /// <returns>A user</returns>
    [McpServerTool(
         Title = "Unblock user",
         Idempotent = true
         ),
         Description("Unmarks the user as blocked")
    ]
    public Task<IActionResult> UnblockUser([Description("User id")] string subject)
        => ExecuteMcpTool(
            () => usersToolInternal.UpdateUser(
                subject: subject,
                username: null,
                email: null,
                firstName: null,
                lastName: null,
                blocked: false
            )
        );
    #endregion

    #region Get
    /// <summary>
    /// Get the user by exact database id (also called 'subject')
    /// </summary>
    /// <returns>The user</returns>
    [McpServerTool(Title = "Get user by id (subject)", ReadOnly = true),
        Description("Get the user by exact database id (also called 'subject')")]
    public Task<IActionResult> GetUserById(
            [Description("User id (also called 'subject')")] string subject
        ) => ExecuteMcpTool(
                () => usersToolInternal.GetUserByIdentifier(subject, false)
            );

    /// <summary>
    /// Gets a detailed list of users by username, full name or email. Use this as the main tool for searching users in the system
    /// </summary>
    /// <returns>A page of users</returns>
    [McpServerTool(Title = "Get users", ReadOnly = true),
        Description("Gets a detailed list of users by username, full name or email. " +
        "Use this as the main tool for searching users in the system.")]
    public Task<IActionResult> GetUsers(
            [Description("Number of page")] int page = 1,
            [Description("Amount of users per page")] int pageSize = 25,
            [Description("Filters by partial match of username, email or full name")] string? query = null,
            [Description("Show active users")] bool active = true,
            [Description("Show blocked users")] bool blocked = false,
            [Description("Show deleted users")] bool deleted = false,
            [Description("Search on the claim values of users")] bool searchOnClaimValue = false,
            [Description("Return also users' claims")] bool includeClaims = false
        )
        => ExecuteMcpTool(
            () => usersToolInternal.Get(
                page: page,
                pageSize: pageSize,
                active: active,
                blocked: blocked,
                deleted: deleted,
                query: query,
                searchOnClaimValue: searchOnClaimValue,
                includeClaims: includeClaims
            )
        );

    /// <summary>
    /// Get users that have the specified role
    /// </summary>
    /// <param name="roleIdOrName">Id or name of the role</param>
    /// <param name="byRoleName">If true, the roleIdOrName is the role name, if false, it's the id</param>
    /// <param name="page">Number of the page to retrieve</param>
    /// <param name="pageSize">Amount of users per page</param>
    /// <param name="active">Show only active users</param>
    /// <param name="blocked">Show only blocked users</param>
    /// <param name="deleted">Show only deleted users</param>
    /// <param name="query">Filters by partial match of username, first name, last name or email</param>
    /// <param name="includeClaims">Return also users' claims</param>
    /// <returns>A page of users</returns>
    [McpServerTool(Title = "Get users by role", ReadOnly = true),
        Description("Get users that have the specified role by id or name")]
    public Task<IActionResult> GetUsersByRole(
            [Description("Role id or name")] string roleIdOrName,
            [Description("If true, the roleIdOrName is the role name, if false, it's the id")] bool byRoleName = false,
            [Description("Number of page")] int page = 1,
            [Description("Amount of users per page")] int pageSize = 25,
            [Description("Filters by partial match of username, email or full name")] string? query = null,
            [Description("Show active users")] bool active = true,
            [Description("Show blocked users")] bool blocked = false,
            [Description("Show deleted users")] bool deleted = false,
            [Description("Return also users' claims")] bool includeClaims = false
        )
        => ExecuteMcpTool(
            () => usersToolInternal.GetUsersByRole(
                roleIdOrName,
                byRoleName,
                page,
                pageSize,
                active,
                blocked,
                deleted,
                query,
                includeClaims
            )
        );

    /// <summary>
    /// Returns all apps where the user is logged in and/or has given consent
    /// </summary>
    /// <param name="subject">Id of the user (sub)</param>
    [McpServerTool(Title = "Get user apps", ReadOnly = true),
        Description("Get user applications where has given consent or is logged in")]
    public Task<IActionResult> GetUserApps(
            [Description("User id (subject)")] string subject
        ) => ExecuteMcpTool(
            () => usersToolInternal.GetUserApps(subject)
        );

    /// <summary>
    /// Returns the external login providers linked to the user
    /// </summary>
    /// <param name="subject">Id of the user (sub)</param>
    [McpServerTool(Title = "Get external logins", ReadOnly = true),
        Description("Get the external login providers linked to the user")]
    public Task<IActionResult> GetExternalLogins([Description("User id (subject)")] string subject)
        => ExecuteMcpTool(
            () => usersToolInternal.GetExternalLogins(subject)
        );
    #endregion

    #region OAuth clients
    /// <summary>
    /// Revokes all consents and tokens the user has given to any application
    /// </summary>
    /// <param name="subject">Id of the user (sub)</param>
    [McpServerTool(Title = "Revoke all user grants", Destructive = true),
        Description("Revokes all consents and tokens the user has given to any application")]
    public Task<IActionResult> RevokeAllUserGrants(
            [Description("User id (subject)")] string subject
        ) => ExecuteMcpTool(
            () => usersToolInternal.RevokeAllUserGrants(subject)
        );

    /// <summary>
    /// Revokes all consents and tokens the user has given to a specific applications
    /// </summary>
    /// <param name="subject">Id of the user (sub)</param>
    /// <param name="clientId">Client_id of the application</param>
    [McpServerTool(Title = "Revoke user grant to client", Destructive = true),
        Description("Revokes all consents and tokens the user has given to a specific application")]
    public Task<IActionResult> RevokeUserGrantToClient(
            [Description("User id (subject)")] string subject,
            [Description("Client id of the application")] string clientId
        ) => ExecuteMcpTool(
            () => usersToolInternal.RevokeUserGrantToClient(subject, clientId)
        );
    #endregion

    #region Webhook
    /// <summary>
    /// Triggers the reset password flow for the specified user through the webhook
    /// </summary>
    /// <param name="subject">User id to reset password for</param>
    [McpServerTool(Title = "Reset User Password", Destructive = true),
        Description("Triggers the reset password flow for the specified user through the webhook")]
    public Task<IActionResult> ResetUserPassword(
            [Description("User id (subject)")] string subject
        ) => ExecuteMcpTool(
            () => usersToolInternal.ResetPassword(subject)
        );

    /// <summary>
    /// Triggers the reset MFA flow for the specified user through the webhook
    /// </summary>
    /// <param name="subject">User id to reset MFA for</param>
    [McpServerTool(Title = "Reset User MFA", Destructive = true),
        Description("Triggers the reset MFA flow for the specified user through the webhook")]
    public Task<IActionResult> ResetUserMfa(
            [Description("User id (subject)")] string subject
        ) => ExecuteMcpTool(
            () => usersToolInternal.ResetMfa(subject)
        );
    #endregion
}
