/*
 * Declares the contract for an internal users controller in which every action is asynchronous and
 * returns an MVC IActionResult. It covers creating users (including an initial admin and a default
 * user), looking them up, paged listing, updates, deletion, role and claim edits, grant
 * revocation, password and MFA resets, external logins, merging and CSV import. Most actions name
 * the target user by a string subject. Request bodies use the Models DTOs, while claims and merges
 * use business-logic types.
 */
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using UserLoginDto = GalviZa.Manager.Models.UserLoginDto;

namespace GalviZa.Manager.UI.Controllers.Internal;

using Models = GalviZa.Manager.Models;

public interface IUsersInternalController
{
    Task<IActionResult> GetDefaultUser();
    Task<IActionResult> Create(Models.CreateUserDto user);
    Task<IActionResult> CreateInitialAdmin(Models.CreateUserDto user);
    Task<IActionResult> Delete(string subject);
    Task<IActionResult> DeleteDefaultUser();
    /// <summary>
    /// The identifier is read as a username only when byUsername is true; by default it is matched
    /// the other way.
    /// </summary>
    Task<IActionResult> GetByIdentifier(string identifier, bool byUsername = false);
    /// <summary>
    /// Unlike GetLightWeight, this listing has no defaults, so callers must pass all five
    /// arguments.
    /// </summary>
    Task<IActionResult> GetWithClaimsAndRoles(int page, int pageSize, string state, string query, string advancedFilters);
    /// <summary>
    /// Paging here starts at page 0 with 25 per page, and the state, query and filter arguments may
    /// be left null.
    /// </summary>
    Task<IActionResult> GetLightWeight(int page = 0, int pageSize = 25, string state = null, string query = null, string advancedFilters = null);
    /// <summary>
    /// The roleId defaults to null, so a caller can omit it and page through results with the same
    /// 0 and 25 defaults.
    /// </summary>
    Task<IActionResult> GetUsersInRole(string roleId = null, int page = 0, int pageSize = 25, string searchTerm = null, string state = null);
    Task<IActionResult> Update(string subject, Models.UserDto user);
    Task<IActionResult> AddRoles(string subject, IList<string> roles);
    Task<IActionResult> DeleteRoles(string subject, IList<string> roles);
    /// <summary>
    /// Adding and deleting claims take the business-logic ClaimDto, whereas EditClaim takes the
    /// separate Models.EditClaimDto.
    /// </summary>
    Task<IActionResult> AddClaim(string subject, BusinessLogic.Entities.Services.ClaimDto claim);
    Task<IActionResult> DeleteClaim(string subject, BusinessLogic.Entities.Services.ClaimDto claim);
    Task<IActionResult> EditClaim(string subject, Models.EditClaimDto editClaimDto);
    Task<IActionResult> GetUserApplications(string subject);
    Task<IActionResult> RevokeAllUserGrants(string subject);
    Task<IActionResult> RevokeUserGrantToClient(string subject, string clientId);
    Task<IActionResult> ResetPassword(string subject);
    Task<IActionResult> ResetMfa(string subject);
    Task<IActionResult> GetUserLogins(string subject);
    Task<IActionResult> DeleteUserLogins(string subject, UserLoginDto userLogin);
    Task<IActionResult> Merge(string subject, BusinessLogic.Logic.Services.MergeUser.MergeUserDto mergeUserDto);
    /// <summary>
    /// Takes the CSV as an uploaded ASP.NET Core IFormFile.
    /// </summary>
    Task<IActionResult> ImportFromCsv(IFormFile file);
}
