using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System.Web;

namespace GalviZa.Manager.BusinessLogic.Attributes;

/// <summary>
/// This attribute is used to decode the scopeName action argument before the action runs
/// </summary>
public class ProcessRouteScopeNameAttribute : ActionFilterAttribute
{
    /// <summary>
    /// Route values arrive URL-encoded, so "my%3Ascope" becomes "my:scope" and a "+" becomes a
    /// space. An action without a scopeName argument is passed through unchanged.
    /// </summary>
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        var arguments = context.ActionArguments;
        if (arguments.TryGetValue("scopeName", out var scopeName))
        {
            var decodedName = HttpUtility.UrlDecode(scopeName.ToString());
            // The decoded value replaces the bound argument, so the action only ever sees the
            // decoded name.
            arguments["scopeName"] = decodedName;
        }

        base.OnActionExecuting(context);
    }
}
