/*
 * Nullable copies of ASP.NET Core authentication option classes, used to carry settings through
 * serialization. Each copying constructor takes every value from a live options object, and each
 * ToOptions merges the carried values back onto a target. On a merge, a null property keeps the
 * target's own value and a set property overwrites it. RemoteAuthenticationOptionsLite adds the
 * remote-handler settings on top of the base scheme settings. IdpOptionsLite only holds identity
 * provider endpoints and signing certificates and has no copy logic.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Cydetra.AspNetCore.Authentication.Saml2p;
using System.Security.Cryptography.X509Certificates;

namespace Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers.Entities;

/// <inheritdoc />
public class AuthenticationSchemeOptionsLite
{
    /// <inheritdoc />
    public AuthenticationSchemeOptionsLite()
    {
    }

    /// <inheritdoc />
    public AuthenticationSchemeOptionsLite(AuthenticationSchemeOptions options)
    {
        // ClaimsIssuer and the Forward targets are copied as they are, so nulls stay null and will
        // not override anything on a later merge.
        ClaimsIssuer = options.ClaimsIssuer;

        ForwardDefault = options.ForwardDefault;
        ForwardAuthenticate = options.ForwardAuthenticate;
        ForwardChallenge = options.ForwardChallenge;
        ForwardForbid = options.ForwardForbid;
        ForwardSignIn = options.ForwardSignIn;
        ForwardSignOut = options.ForwardSignOut;
    }

    /// <inheritdoc />
    public string? ClaimsIssuer { get; set; }

    /// <inheritdoc />
    public string? ForwardDefault { get; set; }
    
    /// <inheritdoc />
    public string? ForwardAuthenticate { get; set; }
    
    /// <inheritdoc />
    public string? ForwardChallenge { get; set; }
    
    /// <inheritdoc />
    public string? ForwardForbid { get; set; }
    
    /// <inheritdoc />
    public string? ForwardSignIn { get; set; }
    
    /// <inheritdoc />
    public string? ForwardSignOut { get; set; }

    /// <inheritdoc />
    public void ToOptions(AuthenticationSchemeOptions? options)
    {
        // A null target is ignored rather than rejected, so callers need not check it first.
        if (options == null)
        {
            return;
        }
        
        // Null means unset. For example, a null ForwardChallenge keeps the target's
        // ForwardChallenge, while "cookies" replaces it.
        options.ClaimsIssuer = ClaimsIssuer ?? options.ClaimsIssuer;
        
        options.ForwardDefault = ForwardDefault ?? options.ForwardDefault;
        options.ForwardAuthenticate = ForwardAuthenticate ?? options.ForwardAuthenticate;
        options.ForwardChallenge = ForwardChallenge ?? options.ForwardChallenge;
        options.ForwardForbid = ForwardForbid ?? options.ForwardForbid;
        options.ForwardSignIn = ForwardSignIn ?? options.ForwardSignIn;
        options.ForwardSignOut = ForwardSignOut ?? options.ForwardSignOut;
    }
}

#pragma warning disable S1133

/// <inheritdoc />
public class IdpOptionsLite
{
    /// <inheritdoc />
    public string? EntityId { get; set; }

    /// <inheritdoc />
    public SamlEndpoint? SingleSignOnEndpoint { get; set; }
    
    /// <inheritdoc />
    public SamlEndpoint? SingleLogoutEndpoint { get; set; }
    
    /// <inheritdoc />
    public SamlEndpoint? ArtifactResolutionEndpoint { get; set; }
    
    /// <inheritdoc />
    [Obsolete("Please use SigningCertificates")]
    public X509Certificate2? SigningCertificate { get; set; }

    /// <inheritdoc />
    public ICollection<X509Certificate2>? SigningCertificates { get; set; }
}

#pragma warning restore S1133

/// <inheritdoc />
public class RemoteAuthenticationOptionsLite : AuthenticationSchemeOptionsLite
{
    /// <inheritdoc />
    public RemoteAuthenticationOptionsLite()
    {
    }

    /// <inheritdoc />
    public RemoteAuthenticationOptionsLite(RemoteAuthenticationOptions options) : base(options)
    {
        // Value-type settings are copied into nullable properties, so a Lite built from live
        // options always has CallbackPath, SaveTokens, both timeouts and AccessDeniedPath set. Its
        // ToOptions will then overwrite those settings on any target.
        CallbackPath = options.CallbackPath;
        SignInScheme = options.SignInScheme;
        SaveTokens = options.SaveTokens;
        RemoteAuthenticationTimeout = options.RemoteAuthenticationTimeout;
        BackchannelTimeout = options.BackchannelTimeout;
        AccessDeniedPath = options.AccessDeniedPath;
        ReturnUrlParameter = options.ReturnUrlParameter;
    }

    /// <inheritdoc />
    public PathString? CallbackPath { get; set; }

    /// <inheritdoc />
    public string? SignInScheme { get; set; }

    /// <inheritdoc />
    public bool? SaveTokens { get; set; }

    /// <inheritdoc />
    public TimeSpan? RemoteAuthenticationTimeout { get; set; }

    /// <inheritdoc />
    public PathString? AccessDeniedPath { get; set; }

    /// <inheritdoc />
    public TimeSpan? BackchannelTimeout { get; set; }

    /// <inheritdoc />
    public string? ReturnUrlParameter { get; set; }

    /// <inheritdoc />
    public void ToOptions(RemoteAuthenticationOptions? options)
    {
        if (options == null)
        {
            return;
        }

        // The base overload merges the inherited ClaimsIssuer and Forward settings first, and the
        // remote-handler settings follow.
        base.ToOptions(options);

        options.CallbackPath = CallbackPath ?? options.CallbackPath;
        options.SignInScheme = SignInScheme ?? options.SignInScheme;
        // Because SaveTokens is bool?, an explicit false still overwrites a target whose
        // SaveTokens is true; only null leaves the target unchanged.
        options.SaveTokens = SaveTokens ?? options.SaveTokens;
        options.RemoteAuthenticationTimeout = RemoteAuthenticationTimeout ?? options.RemoteAuthenticationTimeout;
        options.BackchannelTimeout = BackchannelTimeout ?? options.BackchannelTimeout;
        // An empty PathString is not null, so a carried empty AccessDeniedPath replaces the
        // target's path rather than keeping it.
        options.AccessDeniedPath = AccessDeniedPath ?? options.AccessDeniedPath;
        options.ReturnUrlParameter = ReturnUrlParameter ?? options.ReturnUrlParameter;
    }
}
