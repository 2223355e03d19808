/*
 * Fallback handler for advice the enforcement point could not resolve: it logs one warning per
 * unresolved advice action through a logger named "PEP" and never changes the decision itself.
 * AddDefaultAdviceHandling registers it, and EnforcerAuthorizationAttribute calls it after each
 * evaluation, before checking for a deny.
 */
using Cydetra.Enforcer.PolicyModels;
using Cydetra.Enforcer.Services.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cydetra.Enforcer.AspNetCore
{
    class DefaultUnresolvedAdviceHandler : IEnforcerUnresolvedAdviceHandler
    {
        private readonly IEnforcerLogger logger;

        public DefaultUnresolvedAdviceHandler(IEnforcerLoggerFactory loggerFactory)
        {
            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }
         
            logger = loggerFactory.Create("PEP");
        }
        public Task HandleAdvice(PolicyOutcome outcome, IEnumerable<PolicyEvaluationAction> unresolvedAdvice)
        {
            if (unresolvedAdvice == null)
            {
               throw new ArgumentNullException(nameof(unresolvedAdvice));
            }
            // An empty sequence logs nothing; the outcome argument is not read.
            foreach (var a in unresolvedAdvice)
            {
                logger.LogWarning("Unresolved advice with action name: '" + a.Name + "'");
            }

            return Task.CompletedTask;
        }
    }
}
