using Cydetra.Enforcer.Services.Logging;
using Cydetra.Enforcer.PolicyModels;
using Cydetra.Enforcer.PDP;
using Cydetra.Enforcer.PIP;
using System.Collections.Generic;
using System.Runtime;
using System.Threading.Tasks;
using System.Threading;
using System;
using Microsoft.AspNetCore.Http;
using System.Linq;
using System.Collections.ObjectModel;
using Cydetra.Enforcer.Oasis.Functions;

namespace Cydetra.Enforcer.AspNetCore.PIP
{
    /// <summary>
    /// AttributeValueProvider implementing retrieval of standard attributes describing the HTTP request and request headers - intended for use with ASP.NET
    /// </summary>
    internal class HttpRequestAttributeValueProvider : AttributeValueProvider
    {
        /// <summary>
        /// Every extractor returns null rather than an empty string, so an absent part yields an
        /// empty result instead of a value holding "". Verb, scheme, path, query and host come back
        /// as strings; port comes back as a long.
        /// </summary>
        private static readonly Dictionary<string, Func<HttpRequest, object>> standardValueExtractorMap = new Dictionary<string, Func<HttpRequest, object>>
        {
            [HttpRequestStandardAttributes.Verb] = r => ConvertEmptyToNull(r.Method),
            [HttpRequestStandardAttributes.Scheme] = r => ConvertEmptyToNull(r.Scheme),
            [HttpRequestStandardAttributes.Path] = r => ConvertEmptyToNull(r.Path.ToString()),
            [HttpRequestStandardAttributes.Query] = r => ConvertEmptyToNull(r.QueryString.ToString()),
            [HttpRequestStandardAttributes.Host] = r => ConvertEmptyToNull(r.Host.Host),
            [HttpRequestStandardAttributes.Port] = GetPort,
            [HttpRequestStandardAttributes.Url] = GetUrl,
        };

        /// <summary>
        /// Header and query values always arrive as strings, so they are converted to the
        /// attribute's declared type. A type missing from this map makes the lookup in
        /// GetKeyedValueValue throw KeyNotFoundException.
        /// </summary>
        internal static readonly IReadOnlyDictionary<PolicyValueType, Func<string, object>> TypeCoercionFunctions = new Dictionary<PolicyValueType, Func<string, object>>
        {
            { PolicyValueType.String, input => input },
            { PolicyValueType.Integer, input => StringFunctions.ToInteger(input) },
            { PolicyValueType.Double, input => StringFunctions.ToDouble(input) },
            {PolicyValueType.Boolean, input => StringFunctions.ToBoolean(input) },
            { PolicyValueType.DateTime, input => StringFunctions.ToDateTime(input) },
            { PolicyValueType.Time, input => StringFunctions.ToTime(input) },
            { PolicyValueType.Date, input => StringFunctions.ToDate(input) },
            { PolicyValueType.Duration, input => StringFunctions.ToDuration(input) },
            { PolicyValueType.Money, input => StringFunctions.ToMoney(input) }
        };

        /// <summary>
        /// A reader for the HTTP request to obtain attributes from
        /// </summary>
        private readonly HttpRequest request;
        
        /// <summary>
        /// The supported categories handled by this provider
        /// </summary>
        protected override IEnumerable<string> SupportedCategories { get; } = new string[]
        {
            HttpRequestAttributeCategories.Request,
            HttpRequestAttributeCategories.RequestHeaders,
            HttpRequestAttributeCategories.RequestQuery
        };

        /// <summary>
        /// Create a new instance of HttpRequestAttributeValueProvider using a particular IHttpContextAccessor instance
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public HttpRequestAttributeValueProvider(IHttpContextAccessor contextAccessor)
        {
            // The accessor is checked here, but HttpContext may still be null outside a request,
            // so the request field itself can be null.
            if(contextAccessor == null)
            {
                throw new ArgumentNullException("contextAccessor");
            }

            // The request is taken once, at construction, so an instance only answers for the
            // request that was current when it was built.
            request= contextAccessor.HttpContext?.Request;
        }

        /// <summary>
        /// Produce the full URL from an <see cref="HttpRequest"/> by assembling various properties or null if an adequate URL can't be created
        /// </summary>
        /// <param name="request">The request</param>
        /// <returns>The URL or null</returns>
        private static string GetUrl(HttpRequest request)
        {
            // Without both a scheme and a host no absolute URL can be built, so null is returned
            // rather than a relative fragment.
            if (string.IsNullOrEmpty(request.Scheme) || string.IsNullOrEmpty(request.Host.Host))
                return null;

            return $"{request.Scheme}://{request.Host.ToString()}{request.Path}{request.QueryString.ToString()}";
        }

        /// <summary>
        /// Converts empty string to null, leaving all other values intact
        /// </summary>
        private static object ConvertEmptyToNull(string value)
            => string.IsNullOrWhiteSpace(value) ? null : value;

        /// <summary>
        /// Calculate the port for a <see cref="HttpRequest"/> by it's port number or scheme name (http/https) or (null) if not available
        /// </summary>
        private static object GetPort(HttpRequest request)
        {
            // An explicit port wins. It is widened to long to match the StandardPorts constants,
            // so the cast to T in GetStandardValue sees the same boxed type either way.
            if (request.Host.Port.HasValue)
                return (long)request.Host.Port.Value;

            // With no port and no scheme there is nothing to infer from.
            if (request.Scheme == null)
                return null;

            if (request.Scheme.Equals(HttpSchemes.HTTP, StringComparison.OrdinalIgnoreCase))
                return StandardPorts.HTTP;

            if (request.Scheme.Equals(HttpSchemes.HTTPS, StringComparison.OrdinalIgnoreCase))
                return StandardPorts.HTTPS;

            // Any scheme other than http or https with no explicit port gives no port value.
            return null;
        }

        /// <summary>
        /// Get attribute values from the various groups available in the context of an HTTP request
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         The following attribute categories are supported by this provider:
        /// 
        ///         <para>Any value of <see cref="HttpRequestAttributeCategories"/> describe an HTTP Request. The following
        ///         attributes within the "http-request" category are supported:
        ///         <list type="bullet">
        ///             <item>verb</item>
        ///             <item>scheme</item>
        ///             <item>host</item>
        ///             <item>path</item>
        ///             <item>query</item>
        ///             <item>port</item>
        ///             <item>url</item>
        ///         </list>
        ///         </para>
        ///         
        ///         <para>The "http-header" category allows the specification of any HTTP header as an attribute name,
        ///         such that where a header called "Authorization" is present, giving an attribute name "Authorization" will
        ///         find that header's values.
        ///         </para>
        ///         
        ///         <para>The "http-request-query" category allows the specification of any query string parameter as an attribute name,
        ///         such that where a parameter called "date" is present in the querystring, giving an attribute name "date" will
        ///         find that query string key's values.
        ///         </para>
        ///     </para>
        /// </remarks>
        protected override ValueTask<AttributeValueResult<T>> GetSupportedValue<T>(PolicyAttribute attribute, IAttributeResolver attributeResolver, IEnforcerLogger evaluationLogger, CancellationToken ct)
        {
            var token = ct;
            // The only cancellation point; all work after this is synchronous.
            token.ThrowIfCancellationRequested();

            // With no current HTTP request, every attribute resolves to a cacheable empty result
            // rather than an error.
            if (request is null)
            {
                return new ValueTask<AttributeValueResult<T>>(AttributeValueResult<T>.CacheableEmpty);
            }

            // Header and query lookups use the attribute name as the key. Every other supported
            // category falls through to the fixed standard names.
            if (attribute.Category == HttpRequestAttributeCategories.RequestHeaders)
                return GetKeyedValueValue<T>(attribute, request.Headers.TryGetValue, evaluationLogger);
            if (attribute.Category == HttpRequestAttributeCategories.RequestQuery)
                return GetKeyedValueValue<T>(attribute, request.Query.TryGetValue, evaluationLogger);

            return GetStandardValue<T>(attribute);
        }

        /// <summary>
        ///  Attempt to get a non-collection attribute value from a source HttpRequest
        /// </summary>
        private ValueTask<AttributeValueResult<T>> GetStandardValue<T>(PolicyAttribute attribute)
        {

            // An unknown name, or an extractor that returns null, leaves the cacheable empty
            // result in place.
            var result = AttributeValueResult<T>.CacheableEmpty;

            if (standardValueExtractorMap.TryGetValue(attribute.Name, out var resolverFunc))
            {
                var rawValue = resolverFunc(request);
                if (rawValue != null)
                {
                    // This is a direct unboxing cast. The attribute's T must exactly match the
                    // extractor's type, string or long, or an InvalidCastException is thrown; no
                    // conversion is attempted.
                    var castValue = (T)rawValue;
                    result = new AttributeValueResult<T>(
                        values: new ReadOnlyCollection<T>(
                            new List<T>
                            {
                                castValue
                            }),
                        cacheable: true,
                        sensitivity: PolicyAttributeSensitivity.Confidential);
                }
            }

            return new ValueTask<AttributeValueResult<T>>(result);
        }

        /// <summary>
        /// Attempt to get an attribute value collection using a supplied key and a TryGet delegate from a collection value
        /// - used for headers and request values like querystring parameters
        /// </summary>
        private ValueTask<AttributeValueResult<T>> GetKeyedValueValue<T>(PolicyAttribute attribute, TryGetDelegate tryGet, IEnforcerLogger evaluationLogger)
        {
            var key = attribute.Name;
            // The attribute's type picks the converter before the lookup, so an unmapped type
            // throws even when the key is absent.
            var coercionFunction = TypeCoercionFunctions[attribute.Type];

            // A key that is present yields one result value per header or query value, in their
            // original order, for example "?id=1&id=2" gives two values.
            if (tryGet(key, out var requestValues))
            {
                try
                {
                    // The whole list is built inside the try, so one bad value drops every value
                    // for this key.
                    return new ValueTask<AttributeValueResult<T>>(
                        new AttributeValueResult<T>(
                            values: new ReadOnlyCollection<T>(
                                requestValues.Select(v => (T)coercionFunction(v)).ToList()),
                            cacheable: true,
                            sensitivity: PolicyAttributeSensitivity.Confidential));
                }
                catch (Oasis.Functions.PolicyProcessingErrorException ex)
                {
                    // A conversion failure is logged as a warning and reported as an empty result,
                    // so evaluation goes on as if the key were missing.
                    evaluationLogger.LogWarning($"{ex.Message} for attribute {attribute}.");
                    return new ValueTask<AttributeValueResult<T>>(AttributeValueResult<T>.CacheableEmpty);
                }
            }

            return new ValueTask<AttributeValueResult<T>>(AttributeValueResult<T>.CacheableEmpty);
        }
    }
}
