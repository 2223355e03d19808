/*
 * Wraps another IAuthorizationHandler and checks the current request's user before delegating to
 * it. Each public check first confirms that the user is authenticated and holds a matching scope
 * claim. On failure it returns that result directly; otherwise it awaits the wrapped handler, so
 * the inner handler runs only for users who passed. View accepts admin_api or admin_api_readonly,
 * the other checks need admin_api, and a few resource types bypass the inner handler entirely.
 * Everything is read from the HttpContext supplied by the accessor, so calls must happen during a
 * request.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces;
using Microsoft.AspNetCore.Http;
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

using GalviZa.Manager.Authorization;

namespace GalviZa.Manager.Api.Authorization;

public class AuthorizedAndCorrectScopesAuthorizationHandler : IAuthorizationHandler
{
   private readonly IHttpContextAccessor httpContextAccessor;
   /// <summary>
   /// Inner handler that makes the permission decision once the scope checks pass.
   /// </summary>
   private readonly IAuthorizationHandler component;

   public AuthorizedAndCorrectScopesAuthorizationHandler(IHttpContextAccessor httpContextAccessor, IAuthorizationHandler component)
   {
      this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
      this.component = component ?? throw new ArgumentNullException(nameof(component));
   }

   /// <summary>
   /// Claim types match case-insensitively, but scope values must match exactly. A single scope
   /// claim is treated as a space-separated list, so "admin_api admin_api_readonly" yields two
   /// scopes. With several claims each value counts as one scope, and with none the result is
   /// false.
   /// </summary>
   private bool UserScopesIncludesAny(params string[] scopeNames)
   {
      if (scopeNames == null)
      {
         throw new ArgumentNullException(nameof(scopeNames));
      }

      var userScopes = httpContextAccessor.HttpContext.User.Claims
         .Where(x => string.Equals(x.Type, "scope", StringComparison.OrdinalIgnoreCase))
         .Select(x => x.Value);

      if (userScopes.Count() == 1)
      {
         userScopes = userScopes.First().Split(' ').ToList();
      }

      return scopeNames.Any(requiredScope => userScopes.Contains(requiredScope));
   }

   private bool IsUserAuthenticated()
   {
      var user = httpContextAccessor.HttpContext.User;

      // Succeeds when the primary identity or any of the user's identities is authenticated.
      return user?.Identity?.IsAuthenticated == true
             || user.Identities.Any(claimsIdentity => claimsIdentity.IsAuthenticated);
   }

   public IAuthorizationResult CheckIsAuthorizedAndHasAdminScope()
   {
      return CheckUserIsAuthorisedAndHasMatchingScope("admin_api");
   }

   /// <summary>
   /// Authentication is tested before scopes, so an anonymous caller gets the unauthenticated
   /// message rather than the scope one.
   /// </summary>
   private IAuthorizationResult CheckUserIsAuthorisedAndHasMatchingScope(params string[] scopes)
   {
      var userIsAuthenticated = IsUserAuthenticated();
      if (!userIsAuthenticated)
      {
         return AuthorizationResult.Failed("User is unauthenticated");
      }

      if (!UserScopesIncludesAny(scopes))
      {
         return AuthorizationResult.Failed("User does not have a valid scope");
      }

      return AuthorizationResult.Success;
   }

   /// <summary>
   /// Used for userClaim resources: requires the admin_ui_public scope and at least one sub claim,
   /// matching the claim type case-insensitively without inspecting its value.
   /// </summary>
   public IAuthorizationResult ValidatePublicEndpoint(IAuthorizationResource resource)
   {
      // Check for an authenticated user with the public scope
      var authorizedAndCorrectScopesResult = CheckUserIsAuthorisedAndHasMatchingScope("admin_ui_public");

      if (!authorizedAndCorrectScopesResult.IsAuthorized)
      {
         return authorizedAndCorrectScopesResult;
      }

      var userSub = httpContextAccessor.HttpContext.User.Claims
         .Where(x => string.Equals(x.Type, "sub", StringComparison.OrdinalIgnoreCase))
         .Select(x => x.Value);

      if (!userSub.Any())
      {
         return AuthorizationResult.Failed("User does not have the 'sub' claim");
      }

      return AuthorizationResult.Success;
   }

   public async Task<IAuthorizationResult> CanView(IAuthorizationResource resource)
   {
      // Can be viewed by any authenticated user
      if (resource.ResourceType == "licenseData"
         || resource.ResourceType == "uiConfiguration"
         || resource.ResourceType == "permissions")
      {
         // These types need only an authenticated user; no scope is checked and the inner handler
         // is not consulted.
         if (IsUserAuthenticated())
         {
            return AuthorizationResult.Success;
         }

         return AuthorizationResult.Failed("User is unauthenticated");
      }

      // Can be viewed if they have an external IdP sub claim
      if (resource.ResourceType == "userClaim")
      {
         var validationResult = ValidatePublicEndpoint(resource);
         return validationResult;
      }

      // Must have requested admin OR read-only scopes, and...
      var authorizedAndCorrectScopesResult = CheckUserIsAuthorisedAndHasMatchingScope("admin_api", "admin_api_readonly");

      // ... Check for required permissions
      if (authorizedAndCorrectScopesResult.IsAuthorized)
      {
         return await component.CanView(resource);
      }

      return authorizedAndCorrectScopesResult;
   }

   public async Task<IAuthorizationResult> CanCreate(IAuthorizationResource resource)
   {
      // Creation needs the admin_api scope; the read-only scope is not enough.
      var authorizedAndCorrectScopesResult = CheckIsAuthorizedAndHasAdminScope();

      if (authorizedAndCorrectScopesResult.IsAuthorized)
      {
         return await component.CanCreate(resource);
      }

      return authorizedAndCorrectScopesResult;
   }

   public async Task<IAuthorizationResult> CanUpdate(IAuthorizationResource resource)
   {
      // Can be updated if they have an external IdP sub claim
      if (resource.ResourceType == "userClaim")
      {
         // userClaim updates use only the public-endpoint check and never reach the inner handler.
         var validationResult = ValidatePublicEndpoint(resource);
         return validationResult;
      }

      // else must have admin scope, and...
      var authorizedAndCorrectScopesResult = CheckIsAuthorizedAndHasAdminScope();

      if (authorizedAndCorrectScopesResult.IsAuthorized)
      {
         return await component.CanUpdate(resource);
      }

      return authorizedAndCorrectScopesResult;
   }

   public async Task<IAuthorizationResult> CanDelete(IAuthorizationResource resource)
   {
      var authorizedAndCorrectScopesResult = CheckIsAuthorizedAndHasAdminScope();

      if (authorizedAndCorrectScopesResult.IsAuthorized)
      {
         return await component.CanDelete(resource);
      }

      return authorizedAndCorrectScopesResult;
   }

   public async Task<IAuthorizationResult> CanApplyClaim(IAuthorizationResource container, ClaimDto claim)
   {
      // Same admin_api gate as the other write operations; the claim is passed unchanged to the
      // inner handler.
      var authorizedAndCorrectScopesResult = CheckIsAuthorizedAndHasAdminScope();

      if (authorizedAndCorrectScopesResult.IsAuthorized)
      {
         return await component.CanApplyClaim(container, claim);
      }

      return authorizedAndCorrectScopesResult;
   }
}
