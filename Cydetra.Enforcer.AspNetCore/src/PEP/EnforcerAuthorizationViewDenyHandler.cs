using Microsoft.AspNetCore.Http;
using Cydetra.Enforcer.PolicyModels;
using Cydetra.Enforcer.PEP;
using System.Threading.Tasks;

namespace Cydetra.Enforcer.AspNetCore.PEP
{
    /// <summary>
    /// A base class for <see cref="IEnforcerDenyHandler"/> instances that handle and process Enforcer Deny vs Advice cases into
    /// page responses appropriate to web applications/non-api context.
    /// </summary>
    public abstract class EnforcerAuthorizationViewDenyHandler : IEnforcerDenyHandler
    {
        /// <summary>
        /// Required; the constructor rejects null.
        /// </summary>
        private IDenyPageRenderer renderer;

        /// <summary>
        /// Create a new instance of <see cref="EnforcerAuthorizationViewDenyHandler"/> using the provided arguments
        /// </summary>
        /// <param name="renderer">The renderer used to produce the deny page</param>
        protected EnforcerAuthorizationViewDenyHandler(IDenyPageRenderer renderer)
        {
            this.renderer = renderer ?? throw new System.ArgumentNullException(nameof(renderer));
        }

        /// <summary>
        /// Entry point for processing outcome to compute the details of deny view result to use
        /// </summary>
        /// <param name="outcome"></param>
        /// <returns></returns>
        public abstract DenyViewResult GetDenyViewResult(PolicyEvaluationOutcome outcome);

        /// <summary>
        /// Emit the provided outcome by rendering a deny/advice response in the form of an HTML page.
        /// </summary>
        /// <param name="context">The requesting user's <see cref="HttpContext"/></param>
        /// <param name="outcome">The outcome of the Enforcer evaluation which is to be reported</param>
        /// <returns>A task to await completion of the activity</returns>
        /// <exception cref="System.ArgumentNullException">Thrown when the <see cref="HttpContext"/> is null</exception>
        public async Task SetDenyResult(HttpContext context, PolicyEvaluationOutcome outcome)
        {
            if (context == null)
            {
                throw new System.ArgumentNullException(nameof(context));
            }

            if (outcome == null)
            {
                throw new System.ArgumentNullException(nameof(outcome));
            }

            // The subclass picks the view before the status is set. An exception here leaves the
            // response untouched.
            var denyViewResult = GetDenyViewResult(outcome);

            // The status is set before any body is written, since headers cannot change once
            // rendering starts writing.
            context.Response.StatusCode = 403;

            // A null result gives a bare 403 with no body.
            if (denyViewResult != null)
            {
                await renderer.Render(context, denyViewResult.ViewPath, denyViewResult.Model);
            }
        }
    }
}
