/*
 * Carries a partial update of how a SAML client's incoming requests are checked: the destination
 * and signing requirements, plus signing certificates to add or remove. The bool members are
 * nullable, so each one can be left unset rather than forced to true or false.
 */
using System.ComponentModel;

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.SAML.Sections.Update;

public class UpdateSamlRequestMcpDto
{
    [Description("Use to change if the request destination is required. Incoming requests require a destination so IdentityServer can confirm it is the intended recipient")]
    public bool? RequireRequestDestination { get; set; }
    
    /// <summary>
    /// This is a string rather than a bool because it takes three values: 'true', 'false', or
    /// 'global' to fall back to the global setting.
    /// </summary>
    [Description("Use to change if authentication requests must be signed. This overwrites the global `WantAuthenticationRequestsSigned` setting. Options are: 'true' - require signing, 'false' - don't require signing, 'global' - use global setting WantAuthenticationRequestsSigned")]
    public string? RequireAuthenticationRequestSigned { get; set; }
    
    [Description("Use to change if artifact resolve requests must be signed")]
    public bool? RequireSignedArtifactResolveRequests { get; set; }
    
    [Description("X509Certificate values of the Service Provider's public keys to add. These certificates will be used to validate signatures on incoming SAML requests from the Service Provider.")]
    public List<string>? AddSigningCertificates { get; set; }
               
    /// <summary>
    /// Removals are named by thumbprint, not by the certificate value that AddSigningCertificates
    /// takes.
    /// </summary>
    [Description("The list of thumbprints of the Service Provider's public keys to remove. These certificates will no longer be used to validate signatures on incoming SAML requests from the Service Provider.")]
    public List<string>? RemoveSigningCertificates { get; set; }
}
