using Microsoft.AspNetCore.Http;

namespace GalviZa.Manager.UI.Middleware.CSP;

/// <summary>
/// Adds the Content-Security-Policy header built from the options that UseContentSecurityPolicy
/// configured; with no directive enabled the policy is empty and no header is added.
/// </summary>
public class ContentSecurityPolicyMiddleware
{
    private readonly RequestDelegate next;
    private readonly string policy;

    public ContentSecurityPolicyMiddleware(RequestDelegate next, ContentSecurityPolicyOptions options)
    {
        this.next = next;
        policy = new ContentSecurityPolicyStringGenerator().GenerateContentSecurityPolicyString(options);
    }

    public Task InvokeAsync(HttpContext context)
    {
        if (!string.IsNullOrWhiteSpace(policy))
        {
            context.Response.Headers.Append("Content-Security-Policy", policy);
        }

        return next(context);
    }
}
