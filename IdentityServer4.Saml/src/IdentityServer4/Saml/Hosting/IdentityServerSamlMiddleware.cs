/*
 * ASP.NET Core middleware that routes SAML endpoint requests. For each request it asks the router
 * for a handler. When a handler is found, it makes sure a license check has passed within the last
 * twelve hours, runs the handler, executes any result, and ends the pipeline. When no handler is
 * found, it calls the next middleware. Exceptions raised while routing, checking the license or
 * handling are logged as critical and rethrown.
 */
using System;
using System.Threading.Tasks;
using IdentityServer4.Hosting;
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.License;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using LicensingService = IdentityServer4.Saml.Hosting.LicensingService;

namespace IdentityServer4.Saml.Hosting
{
    internal class IdentityServerSamlMiddleware
    {
        /// <summary>
        /// Fixed key for the in-memory flag that records a passed license check.
        /// </summary>
        private const string CacheKey = "b49fe2ac4a5042e8a5acba854226992e";

        private readonly RequestDelegate next;
        private readonly ILogger logger;

        public IdentityServerSamlMiddleware(RequestDelegate next, ILogger<IdentityServerSamlMiddleware> logger)
        {
            this.next = next;
            this.logger = logger;
        }

        public async Task Invoke(Microsoft.AspNetCore.Http.HttpContext context, ISamlEndpointRouter router, IMemoryCache cache, SamlIdpOptions options)
        {
            try
            {
                var endpoint = router.Find(context);
                if (endpoint != null)
                {
                    logger.LogInformation("Invoking IdentityServer endpoint: {endpointType} for {url}", endpoint.GetType().FullName, context.Request.Path.ToString());

                    // VerifyLicenseKey throws on failure, so the flag is cached only after a
                    // successful check. A failure is logged and rethrown, which fails the request.
                    if(!cache.TryGetValue(CacheKey, out var cacheEntry) || !(bool)cacheEntry) 
                    {
                        LicensingService.VerifyLicenseKey(options.Licensee, options.LicenseKey);

                        // NeverRemove keeps the flag from being evicted under memory pressure. The
                        // twelve-hour absolute expiry still forces a periodic recheck.
                        cache.Set(CacheKey, true, new MemoryCacheEntryOptions()
                            .SetAbsoluteExpiration(TimeSpan.FromHours(12))
                            .SetPriority(Microsoft.Extensions.Caching.Memory.CacheItemPriority.NeverRemove));
                    }

                    var result = await endpoint.ProcessAsync(context);
                    // A null result is skipped, leaving the response as the handler left it.
                    if (result != null)
                    {
                        logger.LogTrace("Invoking result: {type}", result.GetType().FullName);
                        await result.ExecuteAsync(context);
                    }

                    // Matched requests end here and never reach later middleware.
                    return;
                }
            }
            catch (Exception ex)
            {
                logger.LogCritical("Unhandled exception: {exception}", ex.ToString());
                throw;
            }

            // This call sits outside the try block, so exceptions from later middleware are not
            // logged here.
            await next.Invoke(context);
        }
    }
}
