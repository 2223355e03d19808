using Microsoft.AspNetCore.Http;
using Cydetra.Enforcer.PolicyModels;
using Cydetra.Enforcer.PEP;
using System.Threading.Tasks;
using System.IO;

namespace Cydetra.Enforcer.AspNetCore.PEP
{
    /// <summary>
    /// A base class for <see cref="IEnforcerDenyHandler"/> instances that produce API deny responses when an 
    /// Enforcer evaluation yields a deny or advice with unresolved advice.
    /// </summary>
    public abstract class EnforcerAuthorizationApiDenyHandler : IEnforcerDenyHandler
    {
        /// <summary>
        /// The content type to emit for a response, default: "text/plain";
        /// </summary>
        protected virtual string ContentType => StandardContentTypes.PlainText;

        /// <summary>
        /// Get the content for the response from the provided outcome, including details of any unresolved advice
        /// </summary>
        /// <param name="outcome"></param>
        /// <returns></returns>
        protected abstract Task<Stream> GetResponseContent(PolicyEvaluationOutcome outcome);

        /// <summary>
        /// Write unresolved advice details into an API response
        /// </summary>
        /// <param name="context">The request context - to enable modification of the response</param>
        /// <param name="outcome">The deny or advice evaluation outcome</param>
        /// <returns>A task encapsulating the workload of the API response</returns>
        public async Task SetDenyResult(HttpContext context, PolicyEvaluationOutcome outcome)
        {
            // The content is fully built before the headers are set. ContentType and StatusCode
            // must be set before the copy begins sending the body.
            Stream stream = await GetResponseContent(outcome);
            context.Response.ContentType = ContentType;
            context.Response.StatusCode = 403;
            // The returned stream is not disposed here.
            await stream.CopyToAsync(context.Response.Body);
        }
    }
}
