/*
 * Deny handler that answers a denied request with HTTP 403 and writes no body. The builder
 * registers it as the Default handler, which is used when no View or API handler applies.
 */
using Microsoft.AspNetCore.Http;
using Cydetra.Enforcer.PEP;
using System;
using System.Threading.Tasks;

namespace Cydetra.Enforcer.AspNetCore
{
    /// <summary>
    /// Sets the HTTP response to Forbidden
    /// </summary>
    public class ForbidDenyHandler : IEnforcerDenyHandler
    {
        public Task SetDenyResult(HttpContext context, PolicyEvaluationOutcome outcome)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            if (outcome == null)
            {
                throw new ArgumentNullException(nameof(outcome));
            }

            // Only the status code is set; the outcome is checked for null but not written to the
            // response.
            context.Response.StatusCode = StatusCodes.Status403Forbidden;
            return Task.CompletedTask;
        }
    }
}
