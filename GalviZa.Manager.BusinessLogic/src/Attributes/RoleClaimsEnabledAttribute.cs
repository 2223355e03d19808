using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

namespace GalviZa.Manager.BusinessLogic.Attributes;

/// <summary>
/// Serves the role claim routes only while the role claims feature flag is on; otherwise they
/// answer 404 as if they did not exist.
/// </summary>
public class RoleClaimsEnabledAttribute : ActionFilterAttribute
{
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        var featureFlags = context.HttpContext.RequestServices.GetRequiredService<IFeatureFlagService>();
        if (!featureFlags.AreRoleClaimsEnabled())
        {
            context.Result = new NotFoundResult();
            return;
        }

        base.OnActionExecuting(context);
    }
}
