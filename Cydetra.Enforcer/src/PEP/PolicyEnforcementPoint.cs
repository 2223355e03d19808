using Cydetra.Enforcer.PDP;
using Cydetra.Enforcer.PIP;
using Cydetra.Enforcer.PolicyModels;
using Cydetra.Enforcer.Services.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cydetra.Enforcer.PEP
{
    /// <summary>
    /// Gathers the attributes of a request from the request itself and the registered attribute value
    /// providers, asks the decision point, and carries out the decision's obligations and advice. An
    /// obligation that no handler carries out turns the outcome into Deny.
    /// </summary>
    public class PolicyEnforcementPoint : IPolicyEnforcementPoint
    {
        private readonly IPolicyDecisionPoint pdp;
        private readonly IReadOnlyList<IAttributeValueProvider> attributeValueProviders;
        private readonly IEnforcerLogger logger;

        public PolicyEnforcementPoint(IPolicyDecisionPoint pdp, IEnumerable<IAttributeValueProvider> attributeValueProviders, IEnforcerLoggerFactory loggerFactory)
        {
            this.pdp = pdp ?? throw new ArgumentNullException(nameof(pdp));
            // Copied once, so the provider order stays fixed for this instance.
            this.attributeValueProviders = (attributeValueProviders ?? throw new ArgumentNullException(nameof(attributeValueProviders))).ToList();
            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }
            logger = loggerFactory.Create("PEP");
        }

        public Task<PolicyEvaluationOutcome> Evaluate(IAttributeValueProvider requestAttributes)
        {
            // With no handlers, any obligation in the decision turns the outcome into Deny.
            return Evaluate(requestAttributes, Array.Empty<OutcomeActionHandler>(), CancellationToken.None);
        }

        public async Task<PolicyEvaluationOutcome> Evaluate(IAttributeValueProvider requestAttributes, IEnumerable<OutcomeActionHandler> outcomeActionHandlers, CancellationToken ct)
        {
            if (requestAttributes == null)
            {
                throw new ArgumentNullException(nameof(requestAttributes));
            }
            var handlers = (outcomeActionHandlers ?? Enumerable.Empty<OutcomeActionHandler>()).ToList();

            // The request's own attributes come first, then those of the registered providers
            var resolver = new AttributeResolver(new[] { requestAttributes }.Concat(attributeValueProviders).ToList(), logger);
            var decision = await pdp.Evaluate(resolver, logger, ct);

            var outcome = decision.Outcome;
            // Obligations are offered whatever the outcome, Deny included.
            foreach (var obligation in decision.Obligations)
            {
                // Handlers are tried in order and Any stops at the first that returns true, so
                // later handlers never see that obligation.
                if (!handlers.Any(h => h.Handle(obligation)))
                {
                    logger.LogWarning($"Obligation '{obligation.Name}' could not be carried out, so the request is denied");
                    // The loop continues after this, so every remaining obligation is still
                    // offered and logged.
                    outcome = PolicyOutcome.Deny;
                }
            }
            // Advice that no handler takes leaves the outcome unchanged and is returned to the
            // caller.
            var unresolvedAdvice = decision.Advice.Where(a => !handlers.Any(h => h.Handle(a))).ToList();

            logger.LogInformation($"Policy outcome: {outcome}");
            return new PolicyEvaluationOutcome(outcome, unresolvedAdvice);
        }
    }
}
