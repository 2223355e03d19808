using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.Extensions.Options;
using Cydetra.Enforcer.PolicyModels;
using Cydetra.Enforcer.PEP;
using Cydetra.Enforcer.Services.Logging;
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System.Reflection;

namespace Cydetra.Enforcer.AspNetCore.PEP
{
    /// <summary>
    /// An implementation of <see cref="EnforcerAuthorizationViewDenyHandler"/> that uses a Razor view and view model 
    /// indicated by <typeparamref name="T"/>
    /// </summary>
    public class RazorUnresolvedAdviceDenyHandler<T> : EnforcerAuthorizationViewDenyHandler where T : new()
    {
        private readonly IEnforcerLogger logger;

        /// <summary>
        /// Create a new instance of <see cref="RazorUnresolvedAdviceDenyHandler{T}"/>
        /// </summary>
        /// <param name="renderer">The renderer used to produce the deny page</param>
        /// <param name="options">Additional renderer options</param>
        /// <param name="loggerFactory">A factory to produce loggers</param>
        /// <exception cref="ArgumentException">thrown when <typeparamref name="T"/> does not have an EnforcerAdvice attribute
        /// or there are multiple advice types.</exception>
        public RazorUnresolvedAdviceDenyHandler(IDenyPageRenderer renderer, IOptions<RazorUnresolvedAdviceDenyHandlerOptions> options, IEnforcerLoggerFactory loggerFactory)
            :base(renderer)
        {
            if(options == null)
            {
                throw new System.ArgumentNullException(nameof(options));
            }

            if(loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            var myOptions = options.Value;

            this.logger = loggerFactory.Create("RazorUnresolvedAdviceDenyHandler");
            this.ViewPath = myOptions.ViewPath;

            //There must be a ViewPath
            if(string.IsNullOrWhiteSpace(this.ViewPath)) {
                // ViewPath is required, and a blank one fails here at construction rather than at
                // the first denied request.
                throw new ArgumentException();
            }

            //The viewmodel must be decorated with an [EnforcerAdvice] result to indicate the target advice name
            var adviceTargets = typeof(T).GetCustomAttributes(typeof(EnforcerAdviceAttribute), false);
            // Exactly one [EnforcerAdvice] declared directly on T is required; inherited
            // attributes are not counted.
            if (adviceTargets == null || adviceTargets.Length!=1)
            {
                throw new ArgumentException("ViewModel type should be decorated with EnforcerAdviceAttribute");
            }
            this.TargetAdviceName = (adviceTargets.Cast<EnforcerAdviceAttribute>()).Single().AdviceName;
        }

        /// <summary>
        /// The name of the Razor view to render the model
        /// </summary>
        public string ViewPath { get; }

        /// <summary>
        /// The name of the Advice this handler will handle
        /// </summary>
        public string TargetAdviceName{ get; }

        /// <summary>
        /// The type of model created for the view
        /// </summary>
        public Type ModelType => typeof(T);

        /// <inheritdoc/>
        public override DenyViewResult GetDenyViewResult(PolicyEvaluationOutcome outcome)
        {
            //Find the relevant unresolved advice and build the list for it

            var results = PopulateModel(outcome);
            // Even with no matching advice an empty list is passed, so the view always renders and
            // always gets a List<T> model.
            return new DenyViewResult(this.ViewPath, results);
        }

        /// <summary>
        /// Go through advice looking for our target name and add the other contents to the model
        /// </summary>
        private object PopulateModel(PolicyEvaluationOutcome outcome)
        {
            var list = new List<T>();
            var mapper = new OutcomeActionAttributePropertyMapper<T>();

            // Advice is matched by an exact, case-sensitive name.
            foreach (var pea in outcome.UnresolvedAdvice.Where(a => a.Name == this.TargetAdviceName))
            {
                // Advice missing a required argument is logged and left out, so the view model
                // holds only complete entries.
                if (!mapper.AreRequiredAttributesPresent(pea.Arguments, out var missingAttributes))
                {
                    logger.LogWarning(
                        $"When preparing advice viewmodel {typeof(T)} for the deny view, there were missing values for some attributes marked mustbepresent. This advice will be skipped." +
                        $"Attributes: {string.Join(", ", missingAttributes.Select(ma => $"{ma}"))}");
                    continue;
                }

                var path = mapper.CreateAttributeMappedObject(pea.Arguments);
                list.Add(path);
            }

            return list;
        }
    }
}
