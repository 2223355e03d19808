/*
 * Decides a PermissionRequirement by asking the claims-to-permissions service whether the user's
 * claims grant the required permissions. On denial it records an unauthorized-access audit event
 * with the request's method and path, then fails the context. All work runs synchronously, and an
 * already completed task is returned.
 */
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities.Configuration;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;

namespace  GalviZa.Manager.Api.Policy;

public class PermissionRequirementHandler : AuthorizationHandler<PermissionRequirement>
{
    private readonly IMapClaimsToPermissions permissionService;
    private readonly IRecordAuditEventsService audit;
    private readonly IHttpContextAccessor httpContextAccessor;

    public PermissionRequirementHandler(
        IMapClaimsToPermissions permissionService,
        IRecordAuditEventsService audit,
        IHttpContextAccessor httpContextAccessor
        )
    {
        this.permissionService = permissionService;
        this.audit = audit;
        this.httpContextAccessor = httpContextAccessor;
    }

    protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, PermissionRequirement requirement)
    {
        var claims = context.User.Claims;

        // The full permission array goes to the service in one call; whether all or any
        // permissions must match is decided there.
        if (permissionService.HasPermission(claims, requirement.Permissions))
        {
            context.Succeed(requirement);
        }
        else
        {
            // The null-forgiving operator assumes a live HTTP request; calling this handler with
            // no current HttpContext throws here.
            var request = httpContextAccessor.HttpContext!.Request;
            audit.RecordUnauthorizedFailure(
                request.Method, AuditableResourceType.Unknown, request.Path, "");
            // Fail makes the whole authorization attempt fail, even if another handler succeeds
            // this same requirement.
            context.Fail();
        }

        return Task.CompletedTask;
    }
}
