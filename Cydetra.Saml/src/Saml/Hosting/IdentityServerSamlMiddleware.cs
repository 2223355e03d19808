using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Events;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.Hosting;

/// <summary>
/// Serves the SAML endpoints inside the identity server's pipeline: a request that the router
/// matches is handled here (after the licence check) and goes no further.
/// </summary>
public class IdentityServerSamlMiddleware
{
    private readonly RequestDelegate next;
    private readonly ILogger<IdentityServerSamlMiddleware> logger;

    public IdentityServerSamlMiddleware(RequestDelegate next, ILogger<IdentityServerSamlMiddleware> logger)
    {
        this.next = next;
        this.logger = logger;
    }

    public async Task Invoke(HttpContext context, ISamlEndpointRouter router, SamlIdpOptions options)
    {
        try
        {
            var endpoint = router.Find(context);
            if (endpoint != null)
            {
                logger.LogInformation("Invoking SAML endpoint: {endpointType} for {url}", endpoint.GetType().FullName, context.Request.Path.ToString());

                LicensingService.VerifyLicenseKey(options.Licensee, options.LicenseKey);

                var result = await endpoint.ProcessAsync(context);
                if (result != null)
                {
                    logger.LogTrace("Invoking result: {type}", result.GetType().FullName);
                    await result.Execute(context);
                }

                return;
            }
        }
        catch (Exception ex)
        {
            // Logged, raised to the host's event sinks, then rethrown for upstream error handling.
            logger.LogCritical("Unhandled exception: {exception}", ex.ToString());
            var events = context.RequestServices.GetService<ISamlEventService>();
            if (events != null)
            {
                await events.RaiseAsync(new SamlUnhandledExceptionEvent(ex));
            }

            throw;
        }

        await next(context);
    }
}
