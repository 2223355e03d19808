/*
 * Defines OAuth 2.1 and FAPI 2.0 compliance checks as rule objects exposed through static
 * properties. Each rule pairs an id, a result level, a reason and a link into the relevant
 * specification with predicates over the evaluation context's Client and ClientTypeGrouping.
 * IsApplicable narrows which clients a rule is checked against, and MeetsRequirement decides the
 * outcome. The FAPI 2.0 rules are built from the OAuth 2.1 ones with with-expressions, so members
 * they do not override, such as ResultLevel and often IsApplicable, carry over from the base rule.
 * Private helpers test grant types and secret types case-insensitively and treat a null collection
 * as empty.
 */
using GalviZa.Manager.BusinessLogic.Compliance.Extensions;
using GalviZa.Manager.BusinessLogic.Compliance.Models;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.IdentityServer.Compliance.Models;

namespace GalviZa.Manager.BusinessLogic.IdentityServer.Compliance.RuleSets;

/// <summary>
/// Defines a canned set of compliance rules. Each rule is a C# object literal evaluated
/// against a <see cref="ComplianceRuleEvaluationContext{TClient}" />.
/// </summary>
public static class ComplianceRules
{
    /// <summary>
    /// Base address of the OAuth 2.1 draft; OAuth21SectionUrl appends an anchor to it to form each
    /// OAuth 2.1 rule's LearnMoreUrl.
    /// </summary>
    internal const string OAuth21SpecUrl =
        "https://datatracker.ietf.org/doc/html/draft-ietf-oauth-v2-1";

    /// <summary>
    /// Base address of the FAPI 2.0 security profile, which Fapi20SectionUrl extends with a section
    /// anchor for the FAPI rules' links.
    /// </summary>
    internal const string Fapi20SpecUrl =
        "https://openid.net/specs/fapi-security-profile-2_0-final.html";

    /// <summary>
    /// Joins an anchor to the OAuth 2.1 base with a '#', so "name-grant-types" yields
    /// OAuth21SpecUrl followed by "#name-grant-types". The anchor is passed through unchanged, so
    /// it must match the target document exactly.
    /// </summary>
    private static string OAuth21SectionUrl(string anchor) => $"{OAuth21SpecUrl}#{anchor}";

    private static string Fapi20SectionUrl(string section) => $"{Fapi20SpecUrl}#section-{section}";

    /// <summary>
    /// Decides whether a client holds a secret usable for FAPI client authentication, meaning
    /// either an mTLS certificate or a secret of type JWK. Fapi20ClientAuthentication combines it
    /// with RequireClientSecret, and because that rule's IsApplicable always returns true, it
    /// checks every client type. For example, a public client with RequireClientSecret false fails
    /// even if it has a JWK secret, since the &amp;&amp; evaluates the flag first.
    /// </summary>
    private static bool HasFapiClientAuthenticationSecret(DuendeClient client)
    {
        // A certificate alone is sufficient, so the JWK scan below runs only when no X509 secret
        // is present.
        if (HasMutualTlsCertificate(client))
        {
            return true;
        }

        // A null secrets list means no usable secret. The type comparison ignores case, so "jwk"
        // also matches. A secret with a null or empty type never matches here, unlike in the
        // ClientSecrets rule, which counts such a secret as a shared secret.
        var secrets = client.ClientSecrets;
        return secrets != null && secrets.Any(secret =>
            string.Equals(secret.Type, "JWK", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Reports whether any secret is one of the three X509 types, comparing case-insensitively.
    /// Besides feeding HasFapiClientAuthenticationSecret, it lets Fapi20SenderConstrainedTokens
    /// accept a certificate in place of DPoP.
    /// </summary>
    private static bool HasMutualTlsCertificate(DuendeClient client)
    {
        // A null secrets list yields false, so a client without secrets never counts as
        // certificate-bound.
        var secrets = client.ClientSecrets;
        return secrets != null && secrets.Any(secret =>
            string.Equals(secret.Type, "X509Thumbprint", StringComparison.OrdinalIgnoreCase)
            || string.Equals(secret.Type, "X509Name", StringComparison.OrdinalIgnoreCase)
            || string.Equals(secret.Type, "X509CertificateBase64", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Tests for the authorization_code grant, ignoring case. A null grant list counts as not using
    /// it, which makes the PKCE, plain PKCE, redirect URI, FAPI PAR and FAPI refresh-rotation rules
    /// inapplicable to such a client. Fapi20RequirePushedAuthorization replaces the PAR
    /// recommendation's applicability with this check alone, so it also covers public clients, and
    /// it raises the level to NonCompliant. Fapi20RefreshTokenRotation additionally requires
    /// AllowOfflineAccess to pass.
    /// </summary>
    private static bool UsesAuthorizationCodeGrant(DuendeClient client)
    {
        var grants = client.AllowedGrantTypes;
        return grants != null && grants.Any(grantType =>
            string.Equals(grantType, "authorization_code", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Matches the device authorization grant URN, ignoring case, and a null grant list counts as
    /// not using it. Only the PAR recommendation uses it, applying to confidential clients that
    /// allow either this grant or authorization_code.
    /// </summary>
    private static bool UsesDeviceGrant(DuendeClient client)
    {
        var grants = client.AllowedGrantTypes;
        return grants != null && grants.Any(grantType =>
            string.Equals(grantType, "urn:ietf:params:oauth:grant-type:device_code", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// OAuth 2.1: legacy grants are disallowed.
    /// </summary>
    public static IdentityServerComplianceRule AllowedGrantTypes { get; } = new()
    {
        RuleId = "AllowedGrantTypes",
        ResultLevel = ComplianceResultLevel.NonCompliant,
        Reason = "OAuth 2.1 clients must not use the implicit, hybrid, or resource owner password grant types.",
        LearnMoreUrl = OAuth21SectionUrl("name-grant-types"),
        MeetsRequirement = context =>
            context.Client.AllowedGrantTypes == null
            || !context.Client.AllowedGrantTypes.Any(grantType =>
                string.Equals(grantType, "implicit", StringComparison.OrdinalIgnoreCase)
                || string.Equals(grantType, "hybrid", StringComparison.OrdinalIgnoreCase)
                || string.Equals(grantType, "password", StringComparison.OrdinalIgnoreCase))
    };

    /// <summary>
    /// OAuth 2.1: PKCE is required for authorization code clients.
    /// </summary>
    public static IdentityServerComplianceRule RequirePkce { get; } = new()
    {
        RuleId = "RequirePkce",
        ResultLevel = ComplianceResultLevel.NonCompliant,
        Reason = "Clients using the authorization code grant must require PKCE.",
        LearnMoreUrl = OAuth21SectionUrl("name-authorization-request"),
        IsApplicable = context => UsesAuthorizationCodeGrant(context.Client),
        MeetsRequirement = context => context.Client.RequirePkce
    };

    /// <summary>
    /// OAuth 2.1: prohibit the PKCE plain code challenge method.
    /// </summary>
    public static IdentityServerComplianceRule AllowPlainTextPkce { get; } = new()
    {
        RuleId = "AllowPlainTextPkce",
        ResultLevel = ComplianceResultLevel.NonCompliant,
        Reason = "OAuth 2.1 prohibits the PKCE plain code challenge method for authorization code clients.",
        LearnMoreUrl = OAuth21SectionUrl("name-pkce-plain-code-challenge-m"),
        IsApplicable = context => UsesAuthorizationCodeGrant(context.Client),
        MeetsRequirement = context => !context.Client.AllowPlainTextPkce
    };

    /// <summary>
    /// OAuth 2.1: confidential clients must authenticate at the token endpoint.
    /// </summary>
    public static IdentityServerComplianceRule RequireClientSecret { get; } = new()
    {
        RuleId = "RequireClientSecret",
        ResultLevel = ComplianceResultLevel.NonCompliant,
        Reason = "Confidential clients must authenticate with the authorization server at the token endpoint.",
        LearnMoreUrl = OAuth21SectionUrl("name-client-authentication-2"),
        IsApplicable = context => ClientTypeGrouping.OidcConfidential.Intersects(context.ClientTypeGrouping),
        MeetsRequirement = context => context.Client.RequireClientSecret
    };

    /// <summary>
    /// OAuth 2.1: public clients using refresh tokens must rotate or sender-constrain them.
    /// </summary>
    public static IdentityServerComplianceRule RefreshTokenUsage { get; } = new()
    {
        RuleId = "RefreshTokenUsage",
        ResultLevel = ComplianceResultLevel.NonCompliant,
        Reason = "Public clients using refresh tokens must use refresh-token rotation or sender-constrained refresh tokens.",
        LearnMoreUrl = OAuth21SectionUrl("name-refresh-token-recommendatio"),
        IsApplicable = context => ClientTypeGrouping.OidcPublic.Intersects(context.ClientTypeGrouping)
                                  && context.Client.AllowOfflineAccess,
        MeetsRequirement = context => context.Client.RefreshTokenUsage == TokenUsage.OneTimeOnly
                                      || context.Client.RequireDPoP
    };

    /// <summary>
    /// OAuth 2.1: authorization code clients must register redirect URIs.
    /// </summary>
    public static IdentityServerComplianceRule RedirectUris { get; } = new()
    {
        RuleId = "RedirectUris",
        ResultLevel = ComplianceResultLevel.NonCompliant,
        Reason = "Authorization code clients must register at least one complete redirect URI.",
        LearnMoreUrl = OAuth21SectionUrl("name-registration-requirements"),
        IsApplicable = context => UsesAuthorizationCodeGrant(context.Client),
        MeetsRequirement = context => context.Client.RedirectUris != null
                                      && context.Client.RedirectUris.Any(uri => !string.IsNullOrWhiteSpace(uri))
    };

    /// <summary>
    /// Pushed Authorization Requests (RFC 9126) keep request parameters off the front channel.
    /// </summary>
    public static IdentityServerComplianceRule RequirePushedAuthorization { get; } = new()
    {
        RuleId = "RequirePushedAuthorization",
        ResultLevel = ComplianceResultLevel.Recommendation,
        Reason = "Pushed Authorization Requests (PAR) improve security by keeping authorization parameters off the front channel.",
        LearnMoreUrl = "https://datatracker.ietf.org/doc/html/rfc9126#section-2",
        IsApplicable = context => (UsesAuthorizationCodeGrant(context.Client) || UsesDeviceGrant(context.Client))
            && ClientTypeGrouping.OidcConfidential.Intersects(context.ClientTypeGrouping),
        MeetsRequirement = context => context.Client.RequirePushedAuthorization
    };

    /// <summary>
    /// Confidential clients should not use shared secrets; reported as a warning.
    /// </summary>
    public static IdentityServerComplianceRule ClientSecrets { get; } = new()
    {
        RuleId = "ClientSecrets",
        ResultLevel = ComplianceResultLevel.Recommendation,
        Reason = "Shared secrets should not be used in favor of asymmetric cryptographic keys (e.g. mTLS or private key JWT).",
        LearnMoreUrl = OAuth21SectionUrl("name-other-authentication-method"),
        IsApplicable = context => ClientTypeGrouping.OidcConfidential.Intersects(context.ClientTypeGrouping),
        MeetsRequirement = context => context.Client.ClientSecrets == null
                                      || !context.Client.ClientSecrets.Any(s =>
                                          string.Equals(s.Type, "SharedSecret", StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(s.Type))
    };

    /// <summary>
    /// FAPI 2.0: public clients must use DPoP to send-constrain access tokens
    /// </summary>
    public static IdentityServerComplianceRule RequireDPoP { get; } = new()
    {
        RuleId = "RequireDPoP",
        ResultLevel = ComplianceResultLevel.NonCompliant,
        Reason = "FAPI 2.0 requires DPoP sender-constrained tokens.",
        LearnMoreUrl = Fapi20SectionUrl("5.3.3.1"),
        IsApplicable = context => ClientTypeGrouping.OidcPublic.Intersects(context.ClientTypeGrouping),
        MeetsRequirement = context => context.Client.RequireDPoP
    };

    /// <summary>
    /// FAPI 2.0: confidential clients must not rely on shared client secrets.
    /// </summary>
    public static IdentityServerComplianceRule Fapi20ClientAuthentication { get; } = RequireClientSecret with
    {
        RuleId = "Fapi20ClientAuthentication",
        Reason = "FAPI 2.0 clients must use mTLS or private_key_jwt client authentication.",
        LearnMoreUrl = Fapi20SectionUrl("5.3.3.1"),
        IsApplicable = _ => true,
        MeetsRequirement = context => RequireClientSecret.MeetsRequirement(context)
                                      && HasFapiClientAuthenticationSecret(context.Client)
    };

    /// <summary>
    /// Copies RequireDPoP and keeps its NonCompliant level, but its IsApplicable always returns
    /// true, so confidential clients are checked too, not only public ones. The requirement passes
    /// with DPoP or an mTLS certificate. For example, a confidential client with RequireDPoP false
    /// but an X509Thumbprint secret passes, while one with only a shared secret fails. Static
    /// property initializers run in textual order, so each with-based rule must stay below the rule
    /// it copies. Placed above it, the copy would be taken before the base rule is initialized.
    /// </summary>
    public static IdentityServerComplianceRule Fapi20SenderConstrainedTokens { get; } = RequireDPoP with
    {
        RuleId = "Fapi20SenderConstrainedTokens",
        Reason = "FAPI 2.0 clients must use DPoP or mTLS sender-constrained access tokens.",
        LearnMoreUrl = Fapi20SectionUrl("5.3.3.1"),
        IsApplicable = _ => true,
        MeetsRequirement = context => RequireDPoP.MeetsRequirement(context) || HasMutualTlsCertificate(context.Client)
    };

    /// <summary>
    /// FAPI 2.0: authorization code clients must rotate refresh tokens.
    /// </summary>
    public static IdentityServerComplianceRule Fapi20RefreshTokenRotation { get; } = RefreshTokenUsage with
    {
        RuleId = "Fapi20RefreshTokenRotation",
        Reason = "FAPI 2.0 authorization code clients must support refresh tokens and rotate them.",
        LearnMoreUrl = Fapi20SectionUrl("5.3.3.1"),
        IsApplicable = context => UsesAuthorizationCodeGrant(context.Client),
        MeetsRequirement = context => context.Client.AllowOfflineAccess
                                      && context.Client.RefreshTokenUsage == TokenUsage.OneTimeOnly
    };

    /// <summary>
    /// FAPI 2.0: authorization code clients must use PAR.
    /// </summary>
    public static IdentityServerComplianceRule Fapi20RequirePushedAuthorization { get; } = RequirePushedAuthorization with
    {
        RuleId = "RequirePushedAuthorization",
        ResultLevel = ComplianceResultLevel.NonCompliant,
        Reason = "FAPI 2.0 authorization code clients must use Pushed Authorization Requests (PAR).",
        LearnMoreUrl = Fapi20SectionUrl("5.3.3.2"),
        IsApplicable = context => UsesAuthorizationCodeGrant(context.Client)
    };

    /// <summary>
    /// FAPI 2.0: authorization code clients must require PKCE.
    /// </summary>
    public static IdentityServerComplianceRule Fapi20RequirePkce { get; } = RequirePkce with
    {
        Reason = "FAPI 2.0 authorization code clients must require PKCE.",
        LearnMoreUrl = Fapi20SectionUrl("5.3.3.2")
    };

    /// <summary>
    /// FAPI 2.0: authorization code clients must not use PKCE plain.
    /// </summary>
    public static IdentityServerComplianceRule Fapi20DisallowPlainTextPkce { get; } = AllowPlainTextPkce with
    {
        Reason = "FAPI 2.0 authorization code clients must use PKCE with the S256 code challenge method.",
        LearnMoreUrl = Fapi20SectionUrl("5.3.3.2")
    };

    /// <summary>
    /// FAPI 2.0: authorization code clients must register redirect URIs.
    /// </summary>
    public static IdentityServerComplianceRule Fapi20RedirectUris { get; } = RedirectUris with
    {
        Reason = "FAPI 2.0 authorization code clients must register at least one redirect URI.",
        LearnMoreUrl = Fapi20SectionUrl("5.3.3.2")
    };
}
