/*
 * Action filter that URL-decodes a "scopeName" action argument before the action runs, so
 * "api%3Aread" becomes "api:read" and a "+" becomes a space; other arguments are left as they are.
 */
using System.Web;
using Microsoft.AspNetCore.Mvc.Filters;

namespace GalviZa.Manager.BusinessLogic.Attributes;

public class ProcessRouteScopeNameAttribute : ActionFilterAttribute
{
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        IDictionary<string, object?> arguments = context.ActionArguments;
        if(arguments.TryGetValue("scopeName", out object? value))
        {
            string decoded = HttpUtility.UrlDecode(value.ToString());
            arguments["scopeName"] = decoded;
        }
        base.OnActionExecuting(context);
    }
}
