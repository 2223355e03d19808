using System.Collections.Specialized;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Services;

/// <summary>
/// Recognises the return URL that leads back to the SAML SSO endpoint after login.
/// </summary>
public interface ISamlReturnUrlParser
{
    bool IsValidReturnUrl(string returnUrl);
}

/// <summary>
/// Reads the stored SAML request that a login return URL (".../sso/login?requestId=...") points at.
/// </summary>
public class SamlReturnUrlParser : ISamlReturnUrlParser
{
    private readonly ISamlPersistedGrantService persistedGrantService;
    private readonly ISamlNameValueCollectionConverter nameValueCollectionConverter;
    private readonly SamlIdpOptions options;
    private readonly ILogger<ISamlReturnUrlParser> logger;

    public SamlReturnUrlParser(ISamlPersistedGrantService persistedGrantService, ISamlNameValueCollectionConverter nameValueCollectionConverter,
        SamlIdpOptions options, ILogger<ISamlReturnUrlParser> logger)
    {
        this.persistedGrantService = persistedGrantService ?? throw new ArgumentNullException(nameof(persistedGrantService));
        this.nameValueCollectionConverter = nameValueCollectionConverter ?? throw new ArgumentNullException(nameof(nameValueCollectionConverter));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public bool IsValidReturnUrl(string returnUrl)
    {
        // Only local URLs are accepted, so an absolute URL to another host never matches. The
        // path is matched without its query, ordinal and case-sensitive.
        if (IsLocalUrl(returnUrl))
        {
            var index = returnUrl.IndexOf('?');
            var path = index >= 0 ? returnUrl[..index] : returnUrl;
            if (path.EndsWith("sso/login", StringComparison.Ordinal))
            {
                logger.LogTrace("returnUrl is valid");
                return true;
            }
        }

        logger.LogTrace("returnUrl is not valid");
        return false;
    }

    /// <summary>The stored request the return URL names; null when the URL is not a SAML one or the request is gone.</summary>
    protected async Task<ValidatedSamlMessage> ParseIntoValidatedRequest(string returnUrl)
    {
        if (!IsValidReturnUrl(returnUrl))
        {
            return null;
        }

        var query = ReadQueryString(returnUrl);
        var requestId = query.GetValues(options.RequestIdParameter)?.SingleOrDefault();
        return requestId == null ? null : await persistedGrantService.GetRequest(requestId);
    }

    private NameValueCollection ReadQueryString(string url)
    {
        var index = url.IndexOf('?');
        return nameValueCollectionConverter.Convert(new QueryCollection(QueryHelpers.ParseQuery(index >= 0 ? url[index..] : string.Empty)));
    }

    private static bool IsLocalUrl(string url) =>
        !string.IsNullOrEmpty(url)
        && ((url[0] == '/' && (url.Length == 1 || (url[1] != '/' && url[1] != '\\')))
            || (url.Length > 1 && url[0] == '~' && url[1] == '/'));
}
