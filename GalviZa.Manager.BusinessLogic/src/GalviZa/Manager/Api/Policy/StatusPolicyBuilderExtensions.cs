/*
 * Adds a RequirePermission step to policy building that attaches a PermissionRequirement with the
 * given permissions and returns the builder for chaining.
 */
using Microsoft.AspNetCore.Authorization;
using GalviZa.Manager.BusinessLogic.Entities.Configuration;

namespace GalviZa.Manager.Api.Policy
{
    public static class StatusPolicyBuilderExtensions
    {
        public static AuthorizationPolicyBuilder RequirePermission(this AuthorizationPolicyBuilder builder, Permission[] permissions)
        {
            builder.AddRequirements(new PermissionRequirement(permissions));
            return builder;
        }
    }
}
