/*
 * Holds OpenID Connect settings in the lite form plus a Properties dictionary of raw JSON, and
 * converts between that form and OpenIdConnectOptionsExtended. The constructor lets the base take
 * the common settings, then copies the pushed authorization behavior, the extra authorization
 * parameters and Properties itself. ToOptions rebuilds full options from base.ToOptions() and adds
 * those same three back, so a round trip keeps them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Cydetra.DynamicAuthenticationProviders.Serializers.Entities;

namespace GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra;

public class OpenIdConnectOptionsLiteExtended : OpenIdConnectOptionsLite
{
    public IDictionary<string, JsonElement> Properties { get; set; } = new Dictionary<string, JsonElement>();

    public OpenIdConnectOptionsLiteExtended()
    {

    }

    public OpenIdConnectOptionsLiteExtended(OpenIdConnectOptionsExtended? options)
        : base(options)
    {
        // With null input only the base constructor runs, and Properties stays an empty
        // dictionary.
        if (options is null)
        {
            return;
        }

        PushedAuthorizationBehavior = options.PushedAuthorizationBehavior;
        // Both dictionaries are assigned by reference, so this object and the source options share
        // them, and a change through one shows in the other.
        AdditionalAuthorizationParameters = options.AdditionalAuthorizationParameters;
        Properties = options.Properties;
    }

    /// <summary>
    /// Declared with new, so a call through an OpenIdConnectOptionsLite reference reaches the base
    /// method and returns plain options without Properties.
    /// </summary>
    public new OpenIdConnectOptionsExtended ToOptions()
    {
        var options = new OpenIdConnectOptionsExtended();
        var baseOptions = base.ToOptions();

        options.CallbackPath = baseOptions.CallbackPath;
        options.SignInScheme = baseOptions.SignInScheme;
        options.SaveTokens = baseOptions.SaveTokens;
        options.RemoteAuthenticationTimeout = baseOptions.RemoteAuthenticationTimeout;
        options.BackchannelTimeout = baseOptions.BackchannelTimeout;
        options.AccessDeniedPath = baseOptions.AccessDeniedPath;
        options.ReturnUrlParameter = baseOptions.ReturnUrlParameter;

        options.Authority = baseOptions.Authority;
        options.ClientId = baseOptions.ClientId;
        options.ClientSecret = baseOptions.ClientSecret;
        options.GetClaimsFromUserInfoEndpoint = baseOptions.GetClaimsFromUserInfoEndpoint;
        options.RequireHttpsMetadata = baseOptions.RequireHttpsMetadata;
        options.MetadataAddress = baseOptions.MetadataAddress;
        options.MaxAge = baseOptions.MaxAge;
        options.SignedOutCallbackPath = baseOptions.SignedOutCallbackPath;
        options.SignedOutRedirectUri = baseOptions.SignedOutRedirectUri;
        options.RefreshOnIssuerKeyNotFound = baseOptions.RefreshOnIssuerKeyNotFound;
        options.AuthenticationMethod = baseOptions.AuthenticationMethod;
        options.Resource = baseOptions.Resource;
        options.ResponseMode = baseOptions.ResponseMode;
        options.ResponseType = baseOptions.ResponseType;
        options.Prompt = baseOptions.Prompt;
        options.RemoteSignOutPath = baseOptions.RemoteSignOutPath;
        options.SignOutScheme = baseOptions.SignOutScheme;

        options.UseTokenLifetime = baseOptions.UseTokenLifetime;

        options.SkipUnrecognizedRequests = baseOptions.SkipUnrecognizedRequests;

        options.DisableTelemetry = baseOptions.DisableTelemetry;

        options.UsePkce = baseOptions.UsePkce;

        options.AutomaticRefreshInterval = baseOptions.AutomaticRefreshInterval;
        options.RefreshInterval = baseOptions.RefreshInterval;
        options.MapInboundClaims = baseOptions.MapInboundClaims;

        // OpenIdConnectOptions starts with the openid and profile scopes, so clearing first makes
        // the result hold only the copied scopes: [openid, email] stays [openid, email] instead of
        // becoming [openid, profile, openid, email].
        options.Scope.Clear();
        if (baseOptions.Scope.Any())
        {
            foreach (var scope in baseOptions.Scope)
            {
                options.Scope.Add(scope);
            }
        }

        options.PushedAuthorizationBehavior = PushedAuthorizationBehavior;

        if (AdditionalAuthorizationParameters != null)
        {
            foreach (var pair in AdditionalAuthorizationParameters)
            {
                // Add throws if a key already exists in the target dictionary.
                options.AdditionalAuthorizationParameters.Add(pair.Key, pair.Value);
            }
        }

        // Shared by reference, not copied.
        options.Properties = Properties;

        return options;
    }
}
