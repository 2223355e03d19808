/*
 * Blocks a request with a 404 when dynamic authentication is not configured or is disabled. It
 * reads the feature flag from the configuration service on each request.
 */
using GalviZa.Manager.BusinessLogic.Configuration;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System;

namespace AdminUI.Features.DynamicAuthentication
{
    public class DynamicAuthEnabledAttribute : Attribute, IResourceFilter
    {
        public void OnResourceExecuted(ResourceExecutedContext context) { }

        public void OnResourceExecuting(ResourceExecutingContext context)
        {
            var configuration = context.HttpContext.RequestServices.GetService(typeof(IAdminUIConfiguration)) as AdminUIConfiguration;

            // A null flag fails the second check because null never equals Disabled, so this 'not
            // configured' result stands. Setting Result here short-circuits the rest of the
            // pipeline.
            if (configuration.FeatureFlagOptions.EnableDynamicAuthentication == null)
            {
                context.Result = new NotFoundObjectResult("Dynamic Authentication has not been configured");
            }

            if (configuration.FeatureFlagOptions.EnableDynamicAuthentication == DynamicAuthFlag.Disabled)
            {
                context.Result = new NotFoundObjectResult("Dynamic Authentication is Disabled");
            }
        }
    }
}
