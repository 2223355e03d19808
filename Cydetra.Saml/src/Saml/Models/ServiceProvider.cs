using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Cydetra.Saml.Models;

/// <summary>
/// Represents a service provider
/// </summary>
public class ServiceProvider
{
    /// <summary>
    /// Gets or sets their entity id (mandatory)
    /// </summary>
    public string EntityId { get; set; }

    /// <summary>
    /// Gets or sets the authentication requests signing certificate (optional) (not mandatory, as can also be supplied in metadata file)
    /// </summary>
    public List<X509Certificate2> SigningCertificates { get; set; } = new();

    /// <summary>
    /// Gets or sets the assertion encryption certificate (optional)
    /// </summary>
    public X509Certificate2 EncryptionCertificate { get; set; }

    /// <summary>
    /// Gets or sets the claims to saml attribute mapping (optional)
    /// </summary>
    public IDictionary<string, string> ClaimsMapping { get; set; }

    /// <summary>
    /// Gets or sets the a value indicating whether assertions should be encrypted
    /// </summary>
    public bool EncryptAssertions { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether authentication requests received are signed
    /// </summary>
    public bool? RequireAuthenticationRequestsSigned { get; set; }

    /// <summary>
    /// Logout endpoints of this service provider. The list starts empty, never null.
    /// </summary>
    public List<Service> SingleLogoutServices { get; set; } = [];

    /// <summary>
    /// Endpoints that receive assertions. The list starts empty, never null.
    /// </summary>
    public List<Service> AssertionConsumerServices { get; set; } = [];

    /// <summary>
    /// Endpoints used to resolve artifacts. The list starts empty, never null.
    /// </summary>
    public List<Service> ArtifactResolutionServices { get; set; } = [];

    /// <summary>
    /// Gets or sets a value indicating whether artifact responses received are signed
    /// </summary>
    public bool? RequireSignedArtifactResponses { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether artifact resolution requests received are signed
    /// </summary>
    public bool? RequireSignedArtifactResolveRequests { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether assertions in responses should be signed
    /// </summary>
    public bool SignAssertions { get; set; } = true;

    /// <summary>
    /// Gets or sets a value indicating whether this service provider allows IdP initiated SSO
    /// </summary>
    public bool AllowIdpInitiatedSso { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether responses sent to this service provider MUST contain a destination.
    /// </summary>
    public bool RequireSamlMessageDestination { get; set; } = true;

    /// <summary>
    /// Gets or sets the artifact delivery binding type for this service provider.
    /// Overrides the The default ArtifactDeliveryBindingType option for this specific service provider.
    /// Useful if Service Providers to not all support artifact delivery using the binding type.
    /// Valid values are:
    ///   urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect
    ///   urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST
    /// </summary>
    public string ArtifactDeliveryBindingType { get; set; }

    /// <summary>
    /// Gets or sets the name identifier format required by the RP (optional)
    /// </summary>
    public string NameIdentifierFormat { get; set; }
}
