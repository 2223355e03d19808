using System.Net;
using Microsoft.AspNetCore.Http;
using Cydetra.Saml.Extensions;

namespace Cydetra.Saml.Endpoints;

/// <summary>
/// What a SAML endpoint answers, written to the response when executed.
/// </summary>
public interface ISamlEndpointResult
{
    Task Execute(HttpContext context);
}

/// <summary>
/// A SAML endpoint: handles the request its path was routed to.
/// </summary>
public interface ISamlEndpointHandler
{
    Task<ISamlEndpointResult> ProcessAsync(HttpContext context);
}

/// <summary>Redirects the browser (HTTP-Redirect binding, or to a page of the host).</summary>
public class SamlRedirectResult : ISamlEndpointResult
{
    public SamlRedirectResult(string url)
    {
        Url = url ?? throw new ArgumentNullException(nameof(url));
    }

    public string Url { get; }

    public Task Execute(HttpContext context)
    {
        context.Response.AddNoCacheHeaders();
        context.Response.Redirect(Url);
        return Task.CompletedTask;
    }
}

/// <summary>Writes an auto-posting HTML form (HTTP-POST binding).</summary>
public class SamlHtmlResult : ISamlEndpointResult
{
    public SamlHtmlResult(string html)
    {
        Html = html ?? throw new ArgumentNullException(nameof(html));
    }

    public string Html { get; }

    public async Task Execute(HttpContext context)
    {
        context.Response.AddNoCacheHeaders();
        context.Response.ContentType = "text/html; charset=UTF-8";
        await context.Response.WriteAsync(Html);
    }
}

/// <summary>Answers with a bare status code.</summary>
public class SamlStatusCodeResult : ISamlEndpointResult
{
    public SamlStatusCodeResult(HttpStatusCode statusCode)
    {
        StatusCode = (int)statusCode;
    }

    public int StatusCode { get; }

    public Task Execute(HttpContext context)
    {
        context.Response.StatusCode = StatusCode;
        return Task.CompletedTask;
    }
}
