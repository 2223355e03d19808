using Microsoft.AspNetCore.Mvc.Filters;
using System.Web;

namespace GalviZa.Manager.BusinessLogic.Attributes;

/// <summary>
/// Processes the route scope name so that it can be decoded
/// </summary>
public class ProcessRouteScopeNameAttribute: ActionFilterAttribute
{

    /// <summary>
    /// Replaces the "scopeName" action argument with its URL-decoded form before the action runs.
    /// For example, "api%3Aread" becomes "api:read".
    /// </summary>
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        var routeValues = context.ActionArguments;

        if (routeValues.TryGetValue("scopeName", out var scopeNameObj))
        {
            // UrlDecode also turns "+" into a space.
            var scopeName = HttpUtility.UrlDecode(scopeNameObj.ToString());
            routeValues["scopeName"] = scopeName;
        }
        
        base.OnActionExecuting(context);
    }
}
