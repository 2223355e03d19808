/*
 * Moves OpenID Connect settings, plus a free-form map of JSON values, between the full ASP.NET
 * Core options type and a lighter form. The lite constructor lets its base copy the standard
 * settings, then adds pushed authorization behavior, extra authorization parameters and the
 * property map. ToOptions goes the other way: it starts from the base conversion and copies each
 * setting onto a new extended options object. The property map is handed over by reference in both
 * directions.
 */
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Cydetra.DynamicAuthenticationProviders.Serializers.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra
{
    public class OpenIdConnectOptionsExtended : OpenIdConnectOptions
    {
        public IDictionary<string, JsonElement> Properties { get; set; } = new Dictionary<string, JsonElement>();
    }

    public class OpenIdConnectOptionsLiteExtended : OpenIdConnectOptionsLite
    {
        public IDictionary<string, JsonElement> Properties { get; set; } = new Dictionary<string, JsonElement>();


        public OpenIdConnectOptionsLiteExtended() { }

        public OpenIdConnectOptionsLiteExtended(OpenIdConnectOptionsExtended options) : base(options)
        {
            // On null, this returns after the base call, so the three extra members keep their
            // defaults and Properties stays a new empty dictionary.
            if (options == null)
            {
                return;
            }

            PushedAuthorizationBehavior = options.PushedAuthorizationBehavior;
            AdditionalAuthorizationParameters = options.AdditionalAuthorizationParameters;
            // This shares the source's dictionary instance, so edits made through either object
            // appear in both.
            Properties = options.Properties;
        }

        public OpenIdConnectOptionsExtended ToOptions()
        {
            var opt = new OpenIdConnectOptionsExtended();
            // The base conversion yields standard options, so each setting is copied one by one
            // onto the extended type.
            var inputOptions = base.ToOptions();

            opt.CallbackPath = inputOptions.CallbackPath;
            opt.SignInScheme = inputOptions.SignInScheme;
            opt.SaveTokens = inputOptions.SaveTokens;
            opt.RemoteAuthenticationTimeout = inputOptions.RemoteAuthenticationTimeout;
            opt.BackchannelTimeout = inputOptions.BackchannelTimeout;
            opt.AccessDeniedPath = inputOptions.AccessDeniedPath;
            opt.ReturnUrlParameter = inputOptions.ReturnUrlParameter;
            opt.Authority = inputOptions.Authority;
            opt.ClientId = inputOptions.ClientId;
            opt.ClientSecret = inputOptions.ClientSecret;
            opt.GetClaimsFromUserInfoEndpoint = inputOptions.GetClaimsFromUserInfoEndpoint;
            opt.RequireHttpsMetadata = inputOptions.RequireHttpsMetadata;
            opt.MetadataAddress = inputOptions.MetadataAddress;
            opt.MaxAge = inputOptions.MaxAge;
            opt.SignedOutCallbackPath = inputOptions.SignedOutCallbackPath;
            opt.SignedOutRedirectUri = inputOptions.SignedOutRedirectUri;
            opt.RefreshOnIssuerKeyNotFound = inputOptions.RefreshOnIssuerKeyNotFound;
            opt.AuthenticationMethod = inputOptions.AuthenticationMethod;
            opt.Resource = inputOptions.Resource;
            opt.ResponseMode = inputOptions.ResponseMode;
            opt.ResponseType = inputOptions.ResponseType;
            opt.Prompt = inputOptions.Prompt;
            opt.RemoteSignOutPath = inputOptions.RemoteSignOutPath;
            opt.SignOutScheme = inputOptions.SignOutScheme;
            opt.UseTokenLifetime = inputOptions.UseTokenLifetime;
            opt.SkipUnrecognizedRequests = inputOptions.SkipUnrecognizedRequests;
            opt.DisableTelemetry = inputOptions.DisableTelemetry;
            opt.UsePkce = inputOptions.UsePkce;
            opt.AutomaticRefreshInterval = inputOptions.AutomaticRefreshInterval;
            opt.RefreshInterval = inputOptions.RefreshInterval;
            opt.MapInboundClaims = inputOptions.MapInboundClaims;
            // A new OpenIdConnectOptions already holds openid and profile in Scope. Clearing it
            // first means an input scope of just openid yields just openid, not openid plus
            // profile.
            opt.Scope.Clear();

            if (inputOptions.Scope.Any())
            {
                foreach (var s in inputOptions.Scope)
                {
                    opt.Scope.Add(s);
                }
            }
           
            // This comes from this object's own member, not from the base conversion.
            opt.PushedAuthorizationBehavior = PushedAuthorizationBehavior;
           
            // When null, the new options keep their own initially empty parameter collection;
            // otherwise each pair is added.
            if (AdditionalAuthorizationParameters != null)
            {
                foreach (var additionalAuthorizationParameter in AdditionalAuthorizationParameters)
                {
                    opt.AdditionalAuthorizationParameters.Add(additionalAuthorizationParameter.Key, additionalAuthorizationParameter.Value);
                }
            }

            // This is the same dictionary instance, not a copy.
            opt.Properties = Properties;

            return opt;
        }
    }
}
