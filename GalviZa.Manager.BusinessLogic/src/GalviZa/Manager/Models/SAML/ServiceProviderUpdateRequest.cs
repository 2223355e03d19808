/*
 * Request to update a SAML service provider, addressed by ExtendedClientDbId; it carries the same
 * settings as UpdateSamlServiceProviderDTO but holds services as ISamlService values and claim
 * mappings as a plain dictionary.
 */
using System.ComponentModel;
using ISamlService = GalviZa.Manager.BusinessLogic.Logic.Services.Saml.ISamlService;

namespace GalviZa.Manager.Models.SAML;

public class ServiceProviderUpdateRequest
{
    [Description("This is the Extended Client database Id. Do not confuse with ClientId.")]
    public string ExtendedClientDbId { get; set; }
    
    public bool SignAssertions { get; set; }
    public bool EncryptAssertions { get; set; }
    public bool RequireSamlMessageDestination { get; set; }
    public bool AllowIdpInitiatedSso { get; set; }
    /// <summary>
    /// None of the lists or the dictionary is initialised, so each is null unless the caller
    /// supplies it.
    /// </summary>
    public List<ISamlService> SingleLogoutServices { get; set; }
    public List<ISamlService> AssertionConsumerServices { get; set; }
    public List<ISamlService> ArtifactResolutionServices { get; set; }
    public Dictionary<string, string> ClaimMappings { get; set; }
    public bool? RequireAuthenticationRequestsSigned { get; set; }
    public string NameIdentifierFormat { get; set; }
    public string ArtifactDeliveryBindingType { get; set; }
    public bool? RequireSignedArtifactResponses { get; set; }
    public bool? RequireSignedArtifactResolveRequests { get; set; }
}
