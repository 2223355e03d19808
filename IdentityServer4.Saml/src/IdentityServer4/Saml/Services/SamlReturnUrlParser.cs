using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using IdentityServer4.Extensions;
using IdentityServer4.Models;
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Extensions;
using IdentityServer4.Saml.Services.Interfaces;
using IdentityServer4.Services;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;

namespace IdentityServer4.Saml.Services
{
    /// <summary>
    /// Parses a returnURL to look for the SAML middleware URL
    /// </summary>
    /// <seealso cref="IdentityServer4.Services.IReturnUrlParser" />
    public class SamlReturnUrlParser : IReturnUrlParser
    {
        private readonly ISamlPersistedGrantService grants;
        private readonly SamlIdpOptions options;
        private readonly ILogger<SamlReturnUrlParser> logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="SamlReturnUrlParser"/> class.
        /// </summary>
        /// <param name="grants">The grants store.</param>
        /// <param name="options">The configuration options</param>
        /// <param name="logger">The logger.</param>
        /// <exception cref="System.ArgumentNullException">
        /// </exception>
        public SamlReturnUrlParser(ISamlPersistedGrantService grants, SamlIdpOptions options, ILogger<SamlReturnUrlParser> logger)
        {
            this.grants = grants ?? throw new ArgumentNullException(nameof(grants));
            this.options = options ?? throw new ArgumentNullException(nameof(options));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Parses the specified return URL.
        /// </summary>
        /// <param name="returnUrl">The return URL.</param>
        /// <returns></returns>
        public async Task<AuthorizationRequest> ParseAsync(string returnUrl)
        {
            if (IsValidReturnUrl(returnUrl))
            {
                var nvc = ReadQueryStringAsNameValueCollection(returnUrl);
                // If the parameter appears more than once, SingleOrDefault throws rather than
                // picking one of the values.
                var requestId = nvc.GetValues(this.options.UserInteraction.RequestIdParameter)?.SingleOrDefault();
                if (requestId != null)
                {
                    var request = await grants.GetRequest(requestId);
                    if (request != null)
                    {
                        logger.LogTrace($"AuthorizationRequest being returned");
                        return new AuthorizationRequest
                        {
                            ClientId = request.Client?.ClientId ?? request.ServiceProvider?.EntityId ?? request.EntityId
                        };
                    }
                }
            }
            logger.LogTrace($"No AuthorizationRequest being returned");
            return null;
        }

        /// <summary>
        /// Gets a value indicating whether the specified return URL is valid for this parser.
        /// </summary>
        /// <param name="returnUrl">The return URL.</param>
        /// <returns></returns>
        public bool IsValidReturnUrl(string returnUrl)
        {
            // Only local URLs are accepted, so an absolute URL to another host never matches.
            if (returnUrl.IsLocalUrl())
            {
                int index = returnUrl.IndexOf('?');
                if (index >= 0)
                {
                    returnUrl = returnUrl.Substring(0, index);
                }
                // Matched on the path without its query, ordinal and case-sensitive. For example,
                // "/saml/sso/login?x=1" matches but "/saml/SSO/login" does not.
                if (returnUrl.EndsWith("sso/login", StringComparison.Ordinal))
                {
                    logger.LogTrace($"returnUrl is valid");
                    return true;
                }
            }
            logger.LogTrace($"returnUrl is not valid");
            return false;
        }

        /// <summary>
        /// Reads a query string as NameValueCollection for the url
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns></returns>
        public static NameValueCollection ReadQueryStringAsNameValueCollection(string url)
        {
            if (url != null)
            {
                int index = url.IndexOf('?');
                if (index >= 0)
                {
                    // Everything after the first '?' is taken as the query, and a URL with no '?'
                    // is parsed whole as the query.
                    url = url.Substring(index + 1);
                }

                var dictionary = QueryHelpers.ParseNullableQuery(url);
                if (dictionary != null)
                {
                    return dictionary.AsNameValueCollection();
                }
            }
            // A null URL or an empty query gives an empty collection rather than null.
            return new NameValueCollection();
        }
    }
}
