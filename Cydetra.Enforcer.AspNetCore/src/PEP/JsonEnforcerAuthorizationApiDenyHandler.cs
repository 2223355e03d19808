using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Cydetra.Enforcer.PolicyModels;
using Cydetra.Enforcer.PEP;
using Cydetra.Enforcer.Services.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Cydetra.Enforcer.AspNetCore.PEP
{
    /// <summary>
    /// A base for an API response writer that can produce Enforcer Unresolved advice responses in
    /// JSON format.
    /// </summary>
    public abstract class JsonEnforcerAuthorizationApiDenyHandler : EnforcerAuthorizationApiDenyHandler
    {
        /// <summary>
        /// The content type to use for responses
        /// </summary>
        protected override string ContentType => StandardContentTypes.Json;

        /// <summary>
        /// Get the JSON response for Advice and Unresolved Advice to write to the client
        /// </summary>
        /// <param name="outcome"></param>
        /// <returns></returns>
        protected abstract Task<string> GetJson(PolicyEvaluationOutcome outcome);

        /// <summary>
        /// Get a stream of the encoded JSON created by <see cref="GetJson(PolicyEvaluationOutcome)"/>
        /// </summary>
        /// <param name="outcome"></param>
        /// <returns></returns>
        protected override async Task<System.IO.Stream> GetResponseContent(PolicyEvaluationOutcome outcome)
        {
            string json = await GetJson(outcome);

            // Encoded as UTF-8 with no byte order mark.
            return new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(json));
        }
    }

    /// <summary>
    /// A generic implementation of a JSON deny response writer that produces output in JSON format in the
    /// structure of "list of models as defined by type argument T"
    /// </summary>
    public class JsonEnforcerAuthorizationApiDenyHandler<T> : JsonEnforcerAuthorizationApiDenyHandler where T : new()
    {
        private readonly IEnforcerLogger logger;
        private readonly string targetAdvice;

        /// <summary>
        /// Create a new instance of <see cref="JsonEnforcerAuthorizationApiDenyHandler{T}"/>
        /// </summary>
        /// <param name="options">Optional options to specify further output options (i.e. content type)</param>
        /// <param name="loggerFactory">A factory to produce loggers</param>
        public JsonEnforcerAuthorizationApiDenyHandler(IOptions<JsonEnforcerAuthorizationApiDenyHandlerOptions> options, IEnforcerLoggerFactory loggerFactory)
        {
            if(options == null)
            {
                throw new System.ArgumentNullException(nameof(options));
            }

            if(loggerFactory == null)
            {
                throw new System.ArgumentNullException(nameof(loggerFactory));
            }


            // Only the first [EnforcerAdvice] is read; its name selects which unresolved advice
            // this handler reports.
            var advice = typeof(T).GetCustomAttribute<EnforcerAdviceAttribute>();

            if(advice == null)
            {
                throw new System.ArgumentException("Type argument class must have [EnforcerAdvice] attribute", nameof(T));
            }

            this.targetAdvice = advice.AdviceName;

            // A blank configured value falls back to application/json from the base class.
            this.ContentType = string.IsNullOrWhiteSpace(options.Value.ContentType)
                ? base.ContentType
                : options.Value.ContentType;

            this.logger = loggerFactory.Create("JsonEnforcerAuthorizationApiDenyHandler");
        }

        /// <summary>
        /// The content type to use for responses, as configured or the default
        /// </summary>
        protected override string ContentType { get; }

        /// <summary>
        /// Create the actual JSON from the generic type information provided in <typeparamref name="T"/>
        /// </summary>
        protected override Task<string> GetJson(PolicyEvaluationOutcome outcome)
        {
            var mapper = new OutcomeActionAttributePropertyMapper<T>();
            var assembled = new List<T>();

            // Only advice whose name exactly matches the attribute's name is emitted; all other
            // advice is ignored.
            var advice = outcome.UnresolvedAdvice.Where(a => a.Name == targetAdvice);

            foreach (var attributedAdvice in advice)
            {
                // Advice missing any required argument is logged and skipped, so the JSON array
                // may be shorter than the matching advice, or empty as "[]".
                if(!mapper.AreRequiredAttributesPresent(attributedAdvice.Arguments, out var missingAttributes))
                {
                    logger.LogWarning(
                        "Matching advice found but not all required arguments present. Advice will be omitted. " +
                        $"Missing arguments: {string.Join(", ", missingAttributes.Select(ma => $"{ma}"))}");
                    continue;
                }

                var advicePayload = mapper.CreateAttributeMappedObject(attributedAdvice.Arguments);
                assembled.Add(advicePayload);
            }

            // Always a JSON array, even with zero items.
            return Task.FromResult(JsonConvert.SerializeObject(assembled));
        }
    }

    /// <summary>
    /// Provides options for configuring the <see cref="JsonEnforcerAuthorizationApiDenyHandler{T}"/>
    /// </summary>
    public class JsonEnforcerAuthorizationApiDenyHandlerOptions
    {
        /// <summary>
        /// The Content-Type to use for the response or null for default("application/json")
        /// </summary>
        public string ContentType { get; set; }
    }
}
