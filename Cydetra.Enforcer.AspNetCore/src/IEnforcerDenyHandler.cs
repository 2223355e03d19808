using Microsoft.AspNetCore.Http;
using Cydetra.Enforcer.PolicyModels;
using Cydetra.Enforcer.PEP;
using System.Threading.Tasks;

namespace Cydetra.Enforcer.AspNetCore
{
    /// <summary>
    /// Produced to handle the behaviour to exhibit when an Enforcer evaluation has yielded a Deny/Advice case,
    /// and the inbound code requesting an evaluation result expects certain behaviour (for example, a Web
    /// UI versus an API).
    /// </summary>
    public interface IEnforcerDenyHandler
    {
        /// <summary>
        /// Produce output that indicates why a request was denied in the way most appropriate to the context of the task.
        /// For example, in an API perform a 403 response while in a paged context, provide a 403 response that renders a page.
        /// </summary>
        /// <param name="context">The http context - supplied to allow changing response status or setting stuff on the response</param>
        /// <param name="outcome">The outcome of the Enforcer evaluation - this will most likely be Deny or Advice</param>
        /// <returns></returns>
        Task SetDenyResult(HttpContext context, PolicyEvaluationOutcome outcome);
    }
}
