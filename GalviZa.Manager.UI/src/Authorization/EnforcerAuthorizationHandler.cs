/*
 * Answers the same authorization questions as the claim-based handler, but delegates every
 * decision to an external policy enforcement point. Each check builds an
 * AdminUiAuthorizationContext from the resource type and an action name ("create", "view",
 * "update", "delete" or "applyClaim") and attaches the resource identifier. It then awaits the
 * enforcement point's evaluation and converts the outcome to an AuthorizationResult. No state is
 * shared between calls beyond the injected enforcement point.
 */
using System;
using System.Threading.Tasks;
using GalviZa.Manager.Api.Policy;
using GalviZa.Manager.Authorization.Models;
using GalviZa.Manager.BusinessLogic.Entities.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces;
using Cydetra.Enforcer.PEP;
using Cydetra.Enforcer.PIP;
using Cydetra.Enforcer.PolicyModels;

namespace GalviZa.Manager.Authorization
{
    public class EnforcerAuthorizationHandler : IAuthorizationHandler
    {
        /// <summary>
        /// Evaluates the attribute bags built below against the configured policies.
        /// </summary>
        private readonly IPolicyEnforcementPoint pep;

        public EnforcerAuthorizationHandler(IPolicyEnforcementPoint pep)
        {
            this.pep = pep ?? throw new ArgumentNullException(nameof(pep));
        }

        public async Task<IAuthorizationResult> CanCreate(IAuthorizationResource resource)
        {
            // The action string is what policies match on, so renaming it changes which policy
            // rules apply.
            IAttributeValueProvider subjectAttributes = new AdminUiAuthorizationContext(resource.ResourceType, "create")
            {
                ResourceSubject = resource.ResourceIdentifier
            };

            // Evaluation is awaited per call; nothing is cached between checks.
            var enforcerResult = await pep.Evaluate(subjectAttributes);
            return AuthResultFromPolicyEvaluation(enforcerResult);
        }

        public async Task<IAuthorizationResult> CanView(IAuthorizationResource resource)
        {
            IAttributeValueProvider subjectAttributes = new AdminUiAuthorizationContext(resource.ResourceType, "view")
            {
                ResourceSubject = resource.ResourceIdentifier
            };

            var enforcerResult = await pep.Evaluate(subjectAttributes);
            return AuthResultFromPolicyEvaluation(enforcerResult);
        }
        public async Task<IAuthorizationResult> CanUpdate(IAuthorizationResource resource)
        {
            IAttributeValueProvider subjectAttributes = new AdminUiAuthorizationContext(resource.ResourceType, "update")
            {
                ResourceSubject = resource.ResourceIdentifier
            };

            var enforcerResult = await pep.Evaluate(subjectAttributes);
            return AuthResultFromPolicyEvaluation(enforcerResult);
        }
        public async Task<IAuthorizationResult> CanDelete(IAuthorizationResource resource)
        {
            // A null resource throws NullReferenceException when building the context, as in every
            // check here.
            IAttributeValueProvider subjectAttributes = new AdminUiAuthorizationContext(resource.ResourceType, "delete")
            {
                ResourceSubject = resource.ResourceIdentifier
            };

            var enforcerResult = await pep.Evaluate(subjectAttributes);

            return AuthResultFromPolicyEvaluation(enforcerResult);
        }

        public async Task<IAuthorizationResult> CanApplyClaim(IAuthorizationResource container, ClaimDto claim)
        {
            // Claim type and value are added so policies can permit or deny individual claims. A
            // null claim throws NullReferenceException here because it is not checked first.
            IAttributeValueProvider subjectAttributes = new AdminUiAuthorizationContext(container.ResourceType, "applyClaim")
            {
                ResourceSubject = container.ResourceIdentifier,
                ClaimType = claim.Type,
                ClaimValue = claim.Value
            };

            var enforcerResult = await pep.Evaluate(subjectAttributes);
            return AuthResultFromPolicyEvaluation(enforcerResult);
        }

        /// <summary>
        /// Convert a policyEvaluation result into an AuthorizationResult state of success or fail
        /// </summary>
        private IAuthorizationResult AuthResultFromPolicyEvaluation(PolicyEvaluationOutcome pepOutcome)
        {
            // Only an explicit Permit succeeds. Deny and any other outcome count as failure, so an
            // action with no matching policy is refused.
            if (pepOutcome.Outcome == PolicyOutcome.Permit)
                return AuthorizationResult.Success;

            return AuthorizationResult.Failed("User does not have the correct permissions");
        }
    }
}
