/*
 * Action filter that URL-decodes one named action argument a set number of times, two by default,
 * before the action runs, and writes the result back into the argument dictionary.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using System.Net;

namespace GalviZa.Manager.UI.Attributes;

public class RouteParamDecodeAttribute : ActionFilterAttribute
{
    private string paramName;

    private int iterations;

    public RouteParamDecodeAttribute(string paramName, int iterations = 2)
    {
        this.paramName = paramName;
        this.iterations = iterations;
    }

    public override void OnActionExecuting(ActionExecutingContext context)
    {
        // The indexer needs the argument to exist; a value that is not a string becomes null and
        // is written back as null.
        var stringToDecode = context.ActionArguments[paramName] as string;
        var partiallyDecodedString = stringToDecode;
        // Each pass removes one layer of encoding, so "%2541" becomes "%41" and then "A"; zero or
        // negative iterations leave the value unchanged.
        for (var i = 0; i < iterations; i++)
        {
            partiallyDecodedString = WebUtility.UrlDecode(partiallyDecodedString);
        }

        context.ActionArguments[paramName] = partiallyDecodedString;

        base.OnActionExecuting(context);
    }
}
