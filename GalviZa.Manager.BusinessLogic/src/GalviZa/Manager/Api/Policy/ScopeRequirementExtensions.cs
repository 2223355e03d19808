/*
 * Adds a ScopeRequirement for the given scopes to a policy and returns the same builder so calls
 * can chain.
 */
using Microsoft.AspNetCore.Authorization;

namespace GalviZa.Manager.Api.Policy;

public static class ScopeRequirementExtensions
{
    public static AuthorizationPolicyBuilder RequireOAuthScope(this AuthorizationPolicyBuilder builder, params string[] requiredScopes)
    {
        // An empty or missing scope list throws ArgumentNullException from the ScopeRequirement
        // constructor while the policy is being built.
        builder.AddRequirements(new ScopeRequirement(requiredScopes));

        return builder;
    }
}
