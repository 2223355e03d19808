using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Cydetra.Enforcer.AspNetCore.PEP;
using Cydetra.Enforcer.PEP;
using Cydetra.Enforcer.PEP.OutcomeActionHandlers;
using Cydetra.Enforcer.Services.DataMasking;
using Cydetra.Enforcer.Services.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

#nullable enable
namespace Cydetra.Enforcer.AspNetCore
{
    /// <summary>
    /// Acts as a gateway to the Cydetra.Enforcer.AspNetCore library. The presence of this attribute when applied to
    /// actions or types indicates that the Policy Enforcement Point (PEP) pipeline should be traversed in order to 
    /// call the configured Policy Decision Point (PDP) to obtain an advice on whether the subject or principal is permitted
    /// or denied to access the HTTP request for a resource.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class EnforcerAuthorizationAttribute : Attribute, IAsyncActionFilter
    {
        public string? ResourceType { get; set; }
        public string? Resource { get; set; }
        public string? Action { get; set; }

        public DenyHandlerType? PreferredHandlerType { get; set; }

        /// <summary>
        /// Order matters: evaluate, handle unresolved advice, short-circuit on Deny, and only then
        /// run the action and mask its result.
        /// </summary>
        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            var pep = GetPep(context);
            var adviceHandler = GetAdviceHandler(context);
            var denyHandlers = GetDenyHandlers(context);
            var logger = GetLogger(context);
            var maskingHandlerCreator = GetMaskingHandlerCreator(context);
            // A single masking handler is used both during evaluation and after the action, so
            // masks gathered by the PDP outcome are the ones applied to the result.
            var maskingOutcomeActionHandler = maskingHandlerCreator.Create();
            var avc = new Cydetra.Enforcer.AspNetCore.PIP.ActionExecutingContextAttributeValueProvider(context, ResourceType, Action, Resource);
            // CancellationToken.None means request abortion does not cancel policy evaluation.
            var outcome = await pep.Evaluate(avc, new OutcomeActionHandler[] { maskingOutcomeActionHandler }, CancellationToken.None);

            // Advice is handled before the Deny check, so unresolved advice is reported for denied
            // and permitted requests alike.
            await adviceHandler.HandleAdvice(outcome.Outcome, outcome.UnresolvedAdvice);

            // On Deny, next is never invoked, so the action does not run and the deny handler
            // alone shapes the response.
            if (outcome.Outcome == PolicyModels.PolicyOutcome.Deny)
            {
                var handlerToExecute = GetDenyHandlerToExecute(denyHandlers, context, logger);
                await handlerToExecute.SetDenyResult(context.HttpContext, outcome);
                return;
            }


            //await next() will resume / continue the route executing the subsequent MVC action...
            var result = await next.Invoke();
            // Masking can only happen after next, because the result object exists only once the
            // action has run.
            var objectToMask = GetObjectToMask(result);
            if (objectToMask != null)
            {
                //Applies the mask to the outgoing object
                maskingOutcomeActionHandler.ApplyMask(objectToMask);
            }
        }
        /// If the return-type is an object type, the result of the service invocation is serialized using
        /// the configured IOutputFormatter based on the Content-Type header on the HTTP request.
        /// 
        /// If the object being consumed is not within an object type we cannot determine what sort of object it is.
        /// for example, ActionResult.
        private object? GetObjectToMask(ActionExecutedContext context)
        {
            if (context.Result == null) { 
                return null; 
            }
            IActionResult result = context.Result;

            if (result is ViewResult view)
            {
                return view.Model;
            }
            if (result is PartialViewResult partialView)
            {
                return partialView.Model;
            }
            if (result is ObjectResult objectResult)
            {
                return objectResult.Value;
            }
            if (result is JsonResult jsonResult)
            {
                return jsonResult.Value;
            }
            if (result is ViewComponentResult viewComponentResult)
            {
                return viewComponentResult.Model;
            }
            //We cannot determine an object type from any return type that is not a type represenation of 'object'
            return null;
        }

        /// <summary>
        /// Selection order: if no non-default handler exists, use Default. Otherwise use the
        /// explicit preference, falling back to Default when it is unmatched. Otherwise, for an
        /// [ApiController], use API if present and any other handler if not. Otherwise use the only
        /// handler present, or API when there are both. A Default handler must be registered, which
        /// every AddDenyHandler path ensures.
        /// </summary>
        private IEnforcerDenyHandler GetDenyHandlerToExecute(IEnumerable<ITypedEnforcerDenyHandler> denyHandlers,
            ActionExecutingContext context,
            IEnforcerLogger logger)
        {
            var registeredNonDefaultDenyHandlers = denyHandlers.Where(dh => dh.HandlerType != DenyHandlerType.Default).ToList();
            var defaultDenyHandler = denyHandlers.First(dh => dh.HandlerType == DenyHandlerType.Default);
            if (registeredNonDefaultDenyHandlers.Count == 0)
            {
                logger.LogInformation("No deny handlers registered so using the default deny handler");
                return defaultDenyHandler;
            }

            ITypedEnforcerDenyHandler? handlerToUse;
            //Use the handler which is explictly preferred
            if (PreferredHandlerType.HasValue)
            {
                handlerToUse = registeredNonDefaultDenyHandlers.FirstOrDefault(dh => dh.HandlerType == PreferredHandlerType);
                if (handlerToUse == null)
                {
                    logger.LogWarning($"A deny handler preference of {PreferredHandlerType} was declared " +
                        $"by no deny handler matching this type was registered. Using the default deny handler");
                    return defaultDenyHandler;
                }
            }
            //If the controller is an api controller is there an Api deny handler, else use the View type
            else if (IsApiController(context))
            {
                // An [ApiController] with only a View handler registered still gets that View
                // handler.
                handlerToUse = registeredNonDefaultDenyHandlers.FirstOrDefault(dh => dh.HandlerType == DenyHandlerType.API) ??
                    registeredNonDefaultDenyHandlers.First();
            }
            //If there is more than one handler, use the 'Api' handler
            else if (registeredNonDefaultDenyHandlers.Count > 1)
            {
                logger.LogWarning("Deny handler to use is ambiguous, API deny handler will be used");
                handlerToUse = registeredNonDefaultDenyHandlers.First(dh => dh.HandlerType == DenyHandlerType.API);
            }
            else
            {
                handlerToUse = registeredNonDefaultDenyHandlers.First();
            }

            logger.LogInformation($"Deny handler of type {handlerToUse.HandlerType} being used");
            return handlerToUse;
        }

        private bool IsApiController(ActionExecutingContext context)
        {
            // inherit: false means [ApiController] applied only on a base controller class is not
            // detected here.
            return context.Controller.GetType().IsDefined(typeof(ApiControllerAttribute), inherit: false);
        }

        private static IPolicyEnforcementPoint GetPep(ActionExecutingContext context)
        {
            try
            {
                return context.HttpContext.RequestServices.GetRequiredService<IPolicyEnforcementPoint>();
            }
            catch (Exception ex)
            {
                throw new MissingDependencyException("The PolicyEnforcementPoint could not be resolved. Ensure AddPolicyEnforcementPoint is called during start-up.", ex);
            }
        }
        private static IEnforcerUnresolvedAdviceHandler GetAdviceHandler(ActionExecutingContext context)
        {
            try
            {
                return context.HttpContext.RequestServices.GetRequiredService<IEnforcerUnresolvedAdviceHandler>();
            }
            catch (Exception ex)
            {
                throw new MissingDependencyException("An IEnforcerUnresolvedAdviceHandler could not be resolved. Ensure either AddUnresolvedAdviceHandler or " +
                    "AddDefaultAdviceHandling are called during start-up.", ex);
            }
        }
        private static IEnumerable<ITypedEnforcerDenyHandler> GetDenyHandlers(ActionExecutingContext context)
        {
            var svcs = context.HttpContext.RequestServices.GetServices<ITypedEnforcerDenyHandler>();
            // Fails every request if no deny handler was registered at all, even when the outcome
            // later turns out to be Permit.
            if (!svcs.Any())
            {
                throw new MissingDependencyException("An IEnforcerDenyHandler could not be resolved. Ensure either AddDenyHandler or AddDefaultAdviceHandling are called during start-up.");

            }
            return svcs;
        }
        private static IEnforcerLogger GetLogger(ActionExecutingContext context)
        {
            try
            {
                return context.HttpContext.RequestServices.GetRequiredService<IEnforcerLoggerFactory>().Create("EnforcerAuthorizationAttribute");
            }
            catch (Exception ex)
            {
                throw new MissingDependencyException("An IEnforcerLoggerFactory could not be resolved", ex);
            }
        }
        private static IMaskingOutcomeActionHandlerCreator GetMaskingHandlerCreator(ActionExecutingContext context)
        {
            try
            {
                return context.HttpContext.RequestServices.GetRequiredService<IMaskingOutcomeActionHandlerCreator>();
            }
            catch (Exception ex)
            {
                throw new MissingDependencyException("An IMaskingService could not be resolved", ex);
            }
        }
    }
}
