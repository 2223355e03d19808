/*
 * Carries a SAML service provider's settings: signing and encryption flags, endpoint lists for
 * logout, assertion consumer and artifact resolution services, certificate summaries, and claim
 * mappings held in a string dictionary.
 */
using Cydetra.Saml.Configuration;
using System.Security.Cryptography.X509Certificates;
using GalviZa.Manager.BusinessLogic.Dtos.SAML;

namespace GalviZa.Manager.Models.SAML;

public class SamlServiceProviderDTO
{
    /// <summary>
    /// Only SigningCertificates starts as an empty list; the three service lists and ClaimMappings
    /// stay null until they are set.
    /// </summary>
    public SamlServiceProviderDTO()
    {
        this.SigningCertificates = new List<CertificateDescriptionDTO>();
    }

    public bool SignAssertions { get; set; }
    public bool EncryptAssertions { get; set; }
    public bool RequireSamlMessageDestination { get; set; }
    public bool AllowIdpInitiatedSso { get; set; }
    public List<SamlServiceDTO> SingleLogoutServices { get; set; }
    public List<SamlServiceDTO> AssertionConsumerServices { get; set; }
    public List<SamlServiceDTO> ArtifactResolutionServices { get; set; }
    public CertificateDescriptionDTO? EncryptionCertificate { get; set; }
    public List<CertificateDescriptionDTO> SigningCertificates { get; set; }
    public ClaimMappingsCollection ClaimMappings { get; set; }
    public bool? RequireAuthenticationRequestsSigned { get; set; }
    public string NameIdentifierFormat { get; set; }
    public string ArtifactDeliveryBindingType { get; set; }
    public bool? RequireSignedArtifactResponses { get; set; }
    public bool? RequireSignedArtifactResolveRequests { get; set; }
}

/// <summary>
/// A string-to-string dictionary; the map constructor copies the given entries, and the other
/// constructor starts empty.
/// </summary>
public class ClaimMappingsCollection : Dictionary<string, string>
{
    public ClaimMappingsCollection(IDictionary<string, string> map)
        : base(map)
    {
    }

    public ClaimMappingsCollection()
    {
    }
}
