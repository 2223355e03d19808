/*
 * User operations for MCP tools: create, update and delete users, change roles and claims, look
 * users up, search in pages, list apps and external logins, revoke grants, and reset passwords and
 * MFA. The claim arguments use the business-logic ClaimMcpDto. Most methods name the user by
 * subject, while the grant-to-client, password and MFA methods take userId.
 */
using GalviZa.Manager.BusinessLogic.MCP.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using ModelContextProtocol.Server;

namespace GalviZa.Manager.UI.MCP.Tools.Internal;

public interface IUsersMcpToolInternal
{
    // Reusable method to combine the common execute steps.
    Task<IActionResult> ExecuteIdentityStoreAction(
        Func<Task<IActionResult>> actionToProcess,
        Action onFailure);

    /// <summary>
    /// Only the username is required, and the password, contact names, roles and claims may all be
    /// null.
    /// </summary>
    Task<IActionResult> CreateUser(
        string username,
        string password = null,
        string email = null,
        string firstName = null,
        string lastName = null,
        List<string> roles = null,
        List<ClaimMcpDto> claims = null);

    /// <summary>
    /// Null arguments leave the matching field unchanged, and blocked toggles blocking.
    /// </summary>
    Task<IActionResult> UpdateUser(
        string subject,
        string username = null,
        string email = null,
        string firstName = null,
        string lastName = null,
        bool? blocked = null);

    Task<IActionResult> AddRoles(
        string subject,
        List<string> roles);

    Task<IActionResult> DeleteRoles(
        string subject,
        List<string> roles);

    Task<IActionResult> AddClaim(
        string subject,
        ClaimMcpDto claim);

    Task<IActionResult> DeleteClaim(
        string subject,
        ClaimMcpDto claim);

    Task<IActionResult> DeleteUser(string subject);

    /// <summary>
    /// Get has no defaults, so callers must pass paging, all three state flags, the query, and both
    /// flags for claim-value search and claim inclusion.
    /// </summary>
    Task<IActionResult> Get(
        int page,
        int pageSize,
        bool active,
        bool blocked,
        bool deleted,
        string query,
        bool searchOnClaimValue,
        bool includeClaims);

    /// <summary>
    /// The identifier is read as a username only when byUsername is true.
    /// </summary>
    Task<IActionResult> GetUserByIdentifier(
        string identifier,
        bool byUsername = false);

    /// <summary>
    /// roleIdOrName is read as a role name only when byRoleName is true. Paging here defaults to
    /// page 1 with 25 per page, unlike the page 0 default of the controller's listings. By default
    /// only active, unblocked and undeleted users are returned, and claims are not included.
    /// </summary>
    Task<IActionResult> GetUsersByRole(
        string roleIdOrName,
        bool byRoleName = false,
        int page = 1,
        int pageSize = 25,
        bool active = true,
        bool blocked = false,
        bool deleted = false,
        string query = null,
        bool includeClaims = false);

    Task<IActionResult> GetUserApps(string subject);

    Task<IActionResult> GetExternalLogins(string subject);

    Task<IActionResult> RevokeAllUserGrants(string subject);

    /// <summary>
    /// Revokes only the grant between the given user and one client, unlike RevokeAllUserGrants.
    /// </summary>
    Task<IActionResult> RevokeUserGrantToClient(string userId, string clientId);

    Task<IActionResult> ResetPassword(string userId);

    Task<IActionResult> ResetMfa(string userId);
}
