/*
 * Requires OAuth scopes. ScopeRequirement is both the requirement and its own handler, so ASP.NET
 * Core's pass-through handling evaluates it without a separate handler registration.
 * RequireOAuthScope attaches one to a policy. The handler gathers the user's scope claims and
 * succeeds only when every required scope is among them.
 */
using Microsoft.AspNetCore.Authorization;

namespace GalviZa.Manager.Api.Policy
{
    public class ScopeRequirement : AuthorizationHandler<ScopeRequirement>, IAuthorizationRequirement
    {
        IEnumerable<string> RequiredScopes { get; }

        public ScopeRequirement(params string[] requiredScopes)
        {
            // Null and zero-length inputs are both rejected with ArgumentNullException, so a
            // requirement always demands at least one scope.
            if (requiredScopes == null || !requiredScopes.Any())
            {
                throw new ArgumentNullException(nameof(requiredScopes));
            }

            RequiredScopes = requiredScopes;
        }

        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, ScopeRequirement requirement)
        {
            ArgumentNullException.ThrowIfNull(context, nameof(context));

            ArgumentNullException.ThrowIfNull(requirement, nameof(requirement));

            if (context.User is not null)
            {               
                // Split the scopes string into an array
                var authorizedScopes = context.User.Claims.Where(x => string.Equals(x.Type, "scope", StringComparison.OrdinalIgnoreCase)).Select(x => x.Value).ToList();
                // A single claim is treated as a space-delimited list: "api1 api2" becomes api1
                // and api2. With several scope claims, each value is taken whole and not split.
                if (authorizedScopes.Count == 1)
                {
                    authorizedScopes = authorizedScopes.First().Split(' ').ToList();
                }

                // Matching is exact and case-sensitive. A miss calls no Fail, so the requirement
                // just stays unmet and another handler could still satisfy it.
                if (requirement.RequiredScopes.All(requiredScope => authorizedScopes.Contains(requiredScope)))
                {
                    context.Succeed(requirement);
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Public entry point to the protected handler, so it can be invoked directly from outside
        /// the class.
        /// </summary>
        public Task HandleRequirementAsyncSpy(AuthorizationHandlerContext context, ScopeRequirement requirement)
        {
            return HandleRequirementAsync(context, requirement);
        }
    }

    public static class ScopeRequirementExtensions
    {
        public static AuthorizationPolicyBuilder RequireOAuthScope(this AuthorizationPolicyBuilder builder, params string[] requiredScopes)
        {
            builder.AddRequirements(new ScopeRequirement(requiredScopes));
            return builder;
        }
    }
}
