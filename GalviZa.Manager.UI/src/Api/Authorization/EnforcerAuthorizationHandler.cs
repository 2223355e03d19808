/*
 * Delegates every authorization question to an external policy enforcement point. Each method
 * builds an AdminUiAuthorizationContext from the resource type and an action verb (create, view,
 * update, delete or applyClaim). It sets the resource identifier as ResourceSubject, awaits the
 * evaluation and converts the outcome into an IAuthorizationResult.
 */
using System;
using System.Threading.Tasks;
using GalviZa.Manager.Api.Authorization.Models;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces;
using Microsoft.AspNetCore.Http;
using Cydetra.Enforcer.PEP;

using GalviZa.Manager.Authorization;

namespace GalviZa.Manager.Api.Authorization;

public class EnforcerAuthorizationHandler : IAuthorizationHandler
{
   private readonly IPolicyEnforcementPoint pep;

   /// <summary>
   /// The enforcement point is required, and the handler keeps no other state, so every decision
   /// comes from its evaluation.
   /// </summary>
   public EnforcerAuthorizationHandler(IPolicyEnforcementPoint pep)
   {
      this.pep = pep ?? throw new ArgumentNullException(nameof(pep));
   }
   public async Task<IAuthorizationResult> CanCreate(IAuthorizationResource resource)
   {
      var authorizationContext = new AdminUiAuthorizationContext(resource.ResourceType, "create")
      {
         ResourceSubject = resource.ResourceIdentifier
      };

      return AuthResultFromPolicyEvaluation(await pep.Evaluate(authorizationContext));
   }

   /// <summary>
   /// View uses the same context shape as the write actions; only the action string differs.
   /// </summary>
   public async Task<IAuthorizationResult> CanView(IAuthorizationResource resource)
   {
      var authorizationContext = new AdminUiAuthorizationContext(resource.ResourceType, "view")
      {
         ResourceSubject = resource.ResourceIdentifier
      };

      return AuthResultFromPolicyEvaluation(await pep.Evaluate(authorizationContext));
   }

   public async Task<IAuthorizationResult> CanUpdate(IAuthorizationResource resource)
   {
      var authorizationContext = new AdminUiAuthorizationContext(resource.ResourceType, "update")
      {
         ResourceSubject = resource.ResourceIdentifier
      };

      return AuthResultFromPolicyEvaluation(await pep.Evaluate(authorizationContext));
   }

   public async Task<IAuthorizationResult> CanDelete(IAuthorizationResource resource)
   {
      var authorizationContext = new AdminUiAuthorizationContext(resource.ResourceType, "delete")
      {
         ResourceSubject = resource.ResourceIdentifier
      };

      return AuthResultFromPolicyEvaluation(await pep.Evaluate(authorizationContext));
   }

   public async Task<IAuthorizationResult> CanApplyClaim(IAuthorizationResource container, ClaimDto claim)
   {
      // Only this action also sends the claim's type and value as attributes; a null claim throws
      // when claim.Type is read.
      var authorizationContext = new AdminUiAuthorizationContext(container.ResourceType, "applyClaim")
      {
         ResourceSubject = container.ResourceIdentifier,
         ClaimType = claim.Type,
         ClaimValue = claim.Value
      };

      return AuthResultFromPolicyEvaluation(await pep.Evaluate(authorizationContext));
   }

   /// <summary>
   /// Every non-Permit outcome yields the same generic failure message, so the advice does not
   /// reveal which outcome the policy produced.
   /// </summary>
   private IAuthorizationResult AuthResultFromPolicyEvaluation(PolicyEvaluationOutcome pepOutcome)
   {
      // Only an explicit Permit succeeds; every other outcome is treated as failure.
      if (pepOutcome.Outcome == Cydetra.Enforcer.PolicyModels.PolicyOutcome.Permit)
      {
         return AuthorizationResult.Success;
      }

      return AuthorizationResult.Failed("User does not have the correct permissions");
   }
}
