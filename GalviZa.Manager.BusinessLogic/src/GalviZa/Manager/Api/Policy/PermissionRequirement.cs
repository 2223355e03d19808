/*
 * Enforces permission-based authorization. A policy carries a PermissionRequirement holding the
 * permissions, and PermissionRequirementHandler asks the claims-to-permissions service whether the
 * current user's claims satisfy them. A refusal is written to the audit log with the request's
 * method and path before the requirement is failed.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Configuration;
using GalviZa.Manager.BusinessLogic.Services.Auditing;

namespace GalviZa.Manager.Api.Policy
{
    public class PermissionRequirement : IAuthorizationRequirement
    {
        public Permission[] Permissions { get; }

        public PermissionRequirement(Permission[] permissions)
        {
            Permissions = permissions;
        }
    }

    public class PermissionRequirementHandler : AuthorizationHandler<PermissionRequirement>
    {
        private readonly IMapClaimsToPermissions permissionService;
        private readonly IRecordAuditEventsService audit;
        private readonly IHttpContextAccessor httpContextAccessor;

        public PermissionRequirementHandler(IMapClaimsToPermissions permissionService, IRecordAuditEventsService audit, IHttpContextAccessor httpContextAccessor)
        {
            this.permissionService = permissionService;
            this.audit = audit;
            this.httpContextAccessor = httpContextAccessor;
        }

        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, PermissionRequirement requirement)
        {
            var claims = context.User.Claims;
            
            // The whole permission array goes to HasPermission in one call, and this handler adds
            // no matching rule of its own.
            if (permissionService.HasPermission(claims, requirement.Permissions))
            {
                context.Succeed(requirement);
            }
            else
            {
                // Assumes an active HTTP request; outside one HttpContext is null and the
                // null-forgiving access throws.
                HttpRequest httpRequest = httpContextAccessor.HttpContext!.Request;
                audit.RecordUnauthorizedFailure(httpRequest.Method, AuditableResourceType.Unknown, httpRequest.Path, "");

                // Fail makes the whole authorization fail even if another handler succeeds this
                // requirement.
                context.Fail();
            }

            return Task.CompletedTask;
        }
    }
}
