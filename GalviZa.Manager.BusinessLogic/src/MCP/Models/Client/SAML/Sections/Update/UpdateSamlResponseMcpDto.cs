/*
 * Carries a partial update of a SAML client's response settings: assertion signing and encryption,
 * artifact response signing, and the single encryption certificate.
 */
using System.ComponentModel;

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.SAML.Sections.Update;

public class UpdateSamlResponseMcpDto
{
    [Description("Use to change if assertions must be signed")]
    public bool? SignAssertions { get; set; }
    
    [Description("Use to change if assertions must be encrypted")]
    public bool? EncryptAssertions { get; set; }
    
    [Description("Use to change if artifact responses must be signed")]
    public bool? RequireSignedArtifactResponses { get; set; }
    
    /// <summary>
    /// This is a single value, not a list, because it adds or replaces the one encryption
    /// certificate.
    /// </summary>
    [Description("X509Certificate value of the Service Provider's public keys to add or replace. This certificate will be used to encrypt SAML assertions sent to the Service Provider.")]
    public string? AddOrReplaceEncryptionCertificate { get; set; }
    
    /// <summary>
    /// Unlike the other members, this bool is not nullable, so it is false when left unset.
    /// </summary>
    [Description("Set to true to remove the existing encryption certificate to the Service Provider.")]
    public bool RemoveEncryptionCertificate { get; set; }
}
