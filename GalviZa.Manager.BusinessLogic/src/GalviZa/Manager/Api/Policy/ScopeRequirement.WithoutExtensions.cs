using Microsoft.AspNetCore.Authorization;

namespace GalviZa.Manager.Api.Policy;

/// <summary>
/// Authorization scope enforcing a list of required OAuth 2.0 scopes
/// </summary>
public class ScopeRequirement : AuthorizationHandler<ScopeRequirement>, IAuthorizationRequirement
{
    /// <summary>
    /// List of required scopes to authorize.
    /// </summary>
    private IEnumerable<string> RequiredScopes { get; }

    /// <summary>
    /// Create a new  scope enforcing scope
    /// </summary>
    /// <param name="requiredScopes">List of required scopes to authorize.</param>
    public ScopeRequirement(params string[] requiredScopes)
    {
        if (requiredScopes == null || !requiredScopes.Any())
            throw new ArgumentNullException(nameof(requiredScopes));

        RequiredScopes = requiredScopes;
    }

    protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, ScopeRequirement requirement)
    {
        if (context == null) throw new ArgumentNullException(nameof(context));
        if (requirement == null) throw new ArgumentNullException(nameof(requirement));

        if (context.User != null)
        {
            var authorizedScopes = context.User.Claims
                .Where(x => String.Equals(x.Type, "scope", StringComparison.OrdinalIgnoreCase))
                .Select(x => x.Value)
                .ToList();

            if (authorizedScopes.Count == 1)
            {
                authorizedScopes = authorizedScopes.First().Split(' ').ToList();
            }
            
            // Succeed only when all the required scopes are included in the authorized scopes from the claims
            if (requirement.RequiredScopes.All(requiredScope => authorizedScopes.Contains(requiredScope)))
            {
                context.Succeed(requirement);
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// This method is for testing only.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="requirement"></param>
    /// <returns></returns>
    public Task HandleRequirementAsyncSpy(AuthorizationHandlerContext context, ScopeRequirement requirement) => HandleRequirementAsync(context, requirement);
}
