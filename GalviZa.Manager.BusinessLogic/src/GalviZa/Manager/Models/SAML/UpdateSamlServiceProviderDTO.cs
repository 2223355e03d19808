/*
 * Settings to apply to a SAML service provider; it matches SamlServiceProviderDTO without the
 * certificate fields, and none of its lists or its claim mapping collection is initialised, so
 * each is null unless supplied.
 */
using Cydetra.Saml.Configuration;
using System.Security;
using GalviZa.Manager.BusinessLogic.Dtos.SAML;

namespace GalviZa.Manager.Models.SAML;

public class UpdateSamlServiceProviderDTO
{
    public bool SignAssertions { get; set; }
    public bool EncryptAssertions { get; set; }
    public bool RequireSamlMessageDestination { get; set; }
    public bool AllowIdpInitiatedSso { get; set; }
    public List<SamlServiceDTO> SingleLogoutServices { get; set; }
    public List<SamlServiceDTO> AssertionConsumerServices { get; set; }
    public List<SamlServiceDTO> ArtifactResolutionServices { get; set; }
    public ClaimMappingsCollection ClaimMappings { get; set; }
    /// <summary>
    /// These nullable flags can be left null, which is distinct from false.
    /// </summary>
    public bool? RequireAuthenticationRequestsSigned { get; set; }
    public string NameIdentifierFormat { get; set; }
    public string ArtifactDeliveryBindingType { get; set; }
    public bool? RequireSignedArtifactResponses { get; set; }
    public bool? RequireSignedArtifactResolveRequests { get; set; }
}
