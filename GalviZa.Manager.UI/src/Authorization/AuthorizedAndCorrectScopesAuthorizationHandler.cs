/*
 * Wraps another IAuthorizationHandler and puts an authentication and scope gate in front of each
 * of its checks. Each check reads the current user from the HTTP context. The user's identities
 * decide whether they are signed in, and their "scope" claims are compared with the configured
 * admin scope name. Only when that gate passes is the wrapped component asked, and its answer is
 * returned unchanged; otherwise the gate's failure result is returned and the component is not
 * called. A few resource types skip the component and need only authentication or the
 * public-endpoint check.
 */
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces;
using Microsoft.AspNetCore.Http;

namespace GalviZa.Manager.Authorization
{
    public class AuthorizedAndCorrectScopesAuthorizationHandler : IAuthorizationHandler
    {
        private readonly IHttpContextAccessor httpContextAccessor;
        /// <summary>
        /// The wrapped handler, consulted only after the local checks pass; its result becomes the
        /// final result.
        /// </summary>
        private readonly IAuthorizationHandler component;
        private readonly IAdminUIConfiguration adminUiConfiguration;

        public AuthorizedAndCorrectScopesAuthorizationHandler(IHttpContextAccessor httpContextAccessor, IAuthorizationHandler component, IAdminUIConfiguration adminUiConfiguration)
        {
            this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
            this.component = component ?? throw new ArgumentNullException(nameof(component));
            this.adminUiConfiguration = adminUiConfiguration ?? throw new ArgumentNullException(nameof(adminUiConfiguration));
        }

        /// <summary>
        /// True when the user holds at least one of the given scopes. Claim types are matched
        /// ignoring case, but scope values must match exactly.
        /// </summary>
        private bool UserScopesIncludesAny(params string[] scopeNames)
        {
            if (scopeNames == null)
            {
                throw new ArgumentNullException("scopeNames");
            }

            var userScopes = httpContextAccessor.HttpContext.User
                .Claims
                .Where(x => string.Equals(x.Type, "scope", StringComparison.OrdinalIgnoreCase))
                .Select(x => x.Value);

            // A single scope claim may carry several space-separated scopes: "admin_ui
            // admin_ui_readonly" becomes two entries. With two or more scope claims, each value is
            // used as it is and not split.
            if (userScopes.Count() == 1)
            {
                userScopes = userScopes.First().Split(' ').ToList();
            }

            return scopeNames.Any((requiredScope) => userScopes.Contains(requiredScope));
        }

        private bool IsUserAuthenticated()
        {
            var user = httpContextAccessor.HttpContext.User;
            // The user counts as signed in if the primary identity or any other identity on the
            // principal is authenticated.
            return user?.Identity?.IsAuthenticated == true ||
                   user.Identities.Any((claimsIdentity) => claimsIdentity.IsAuthenticated);
        }

        public IAuthorizationResult CheckIsAuthorizedAndHasAdminScope()
        {
            return CheckUserIsAuthorisedAndHasMatchingScope(adminUiConfiguration.AdminUICustomScopeName);
        }

        /// <summary>
        /// Authentication is checked first, so an unauthenticated user gets that message rather
        /// than the scope message.
        /// </summary>
        private IAuthorizationResult CheckUserIsAuthorisedAndHasMatchingScope(params string[] scopes)
        {
            bool isAuthenticated = IsUserAuthenticated();
            if (isAuthenticated == false)
            {
                return AuthorizationResult.Failed("User is unauthenticated");
            }

            if (UserScopesIncludesAny(scopes) == false)
            {
                return AuthorizationResult.Failed("User does not have a valid scope");
            }

            return AuthorizationResult.Success;
        }

        public IAuthorizationResult ValidatePublicEndpoint(IAuthorizationResource resource)
        {
            // Requires the fixed admin_ui_public scope rather than the configured admin scope, and
            // also at least one "sub" claim.
            var baseResult = CheckUserIsAuthorisedAndHasMatchingScope("admin_ui_public");
            if (!baseResult.IsAuthorized)
            {
                return baseResult;
            }

            var userSub = httpContextAccessor.HttpContext.User
                .Claims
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
            // These resource types need only a signed-in user, with no scope or component check.
            if (resource.ResourceType == "licenseData" ||
                resource.ResourceType == "uiConfiguration" ||
                resource.ResourceType == "permissions")
            {
                return IsUserAuthenticated()
                    ? AuthorizationResult.Success
                    : AuthorizationResult.Failed("User is unauthenticated");
            }

            if (resource.ResourceType == "userClaim")
            {
                return ValidatePublicEndpoint(resource);
            }

            // Viewing also accepts a read-only scope: with a configured name of admin_ui, either
            // admin_ui or admin_ui_readonly passes.
            var baseResult = CheckUserIsAuthorisedAndHasMatchingScope(adminUiConfiguration.AdminUICustomScopeName, adminUiConfiguration.AdminUICustomScopeName + "_readonly"); 
            if (baseResult.IsAuthorized)
            {
                // Check the component implementation
                var result = await component.CanView(resource);
                return result;
            }
            return baseResult;
        }

        public async Task<IAuthorizationResult> CanCreate(IAuthorizationResource resource)
        {
            var baseResult = CheckIsAuthorizedAndHasAdminScope();
            if (baseResult.IsAuthorized)
            {
                // Check the component implementation
                var result = await component.CanCreate(resource);
                return result;
            }
            return baseResult;
        }

        public async Task<IAuthorizationResult> CanUpdate(IAuthorizationResource resource)
        {
            // Updating a user claim uses the same public-endpoint rule as viewing one, not the
            // admin scope.
            if (resource.ResourceType == "userClaim")
            {
                return ValidatePublicEndpoint(resource);
            }

            var baseResult = CheckIsAuthorizedAndHasAdminScope();
            if (baseResult.IsAuthorized)
            {
                // Check the component implementation
                var result = await component.CanUpdate(resource);
                return result;
            }
            return baseResult;
        }

        public async Task<IAuthorizationResult> CanDelete(IAuthorizationResource resource)
        {
            var baseResult = CheckIsAuthorizedAndHasAdminScope();
            if (baseResult.IsAuthorized)
            {
                // Check the component implementation
                var result = await component.CanDelete(resource);
                return result;
            }
            return baseResult;
        }

        public async Task<IAuthorizationResult> CanApplyClaim(IAuthorizationResource container, ClaimDto claim)
        {
            var baseResult = CheckIsAuthorizedAndHasAdminScope();
            if (baseResult.IsAuthorized)
            {
                // Check the component implementation
                var result = await component.CanApplyClaim(container, claim);
                return result;
            }
            return baseResult;
        }
    }
}
