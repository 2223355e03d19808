using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Configuration;

/// <summary>
/// Per-request service provider settings, built by Saml2pAuthenticationOptions.GetSamlSpOptions.
/// </summary>
public class SamlSpOptions : SamlOptions
{
    public string EntityId { get; set; }

    public PathString AcsPath { get; set; }

    public PathString ArsPath { get; set; }

    /// <summary>
    /// Every bool in this class defaults to false, so each signing, encryption and Require... check
    /// is off until it is set.
    /// </summary>
    public bool AuthenticationRequestsSigned { get; set; }

    public X509Certificate2 SigningCertificate { get; set; }

    /// <summary>
    /// Starts as an empty list. The other collections here (AllowedIdPs,
    /// AllowedIdpInitiatedRelayStates, AttributeConsumingServices) stay null unless assigned.
    /// </summary>
    public ICollection<X509Certificate2> ValidationCertificates { get; set; } = new List<X509Certificate2>();

    public X509Certificate2 EncryptionCertificate { get; set; }

    public bool RequireEncryptedAssertions { get; set; }

    public bool WantAssertionsSigned { get; set; }

    public List<AttributeConsumingService> AttributeConsumingServices { get; set; }

    /// <summary>
    /// Null leaves the index unset; any int value, including 0, is a real index.
    /// </summary>
    public int? AttributeConsumingServiceIndex { get; set; }

    public ServiceProviderMetadataOptions MetadataOptions { get; set; }

    public bool ForceAuthentication { get; set; }

    public RequestedAuthenticationContext RequestedAuthenticationContext { get; set; }

    public string ProtocolBinding { get; set; }

    public string NameIdClaimType { get; set; }

    public string IdPSessionIndexClaimType { get; set; }

    public NameIdPolicy NameIdPolicy { get; set; }

    public Saml2Subject AuthenticationRequestSubject { get; set; }

    public ICollection<string> AllowedIdPs { get; set; }

    public ICollection<string> AllowedIdpInitiatedRelayStates { get; set; }

    public bool RequireSamlMessageDestination { get; set; }

    public bool RequireSignedLogoutRequests { get; set; }

    public bool RequireSignedLogoutResponses { get; set; }

    public bool RequireAuthenticatedUserForLogoutRequests { get; set; }

    public bool RequireSignedArtifactResolveRequests { get; set; }

    public bool RequireSignedArtifactResponses { get; set; }

    public bool SkipAuthnContextCheck { get; set; }

    public bool ThrowOnLogoutErrors { get; set; }

    public string SignOutScheme { get; set; }

    /// <summary>
    /// With AcsPath or ArsPath left empty, these return only scheme, host and path base, as
    /// GetEndpoint concatenates them unchanged.
    /// </summary>
    public string GetSamlSpAcsEndpoint(HttpContext context) => GetEndpoint(context, AcsPath);

    public string GetSamlArsEndpoint(HttpContext context) => GetEndpoint(context, ArsPath);
}
