/*
 * Defines the input types for changing the endpoints, request rules and response rules of a SAML
 * service-provider client. Unlike the read models, the endpoint strings and lists carry no ? marks
 * and this file has no #nullable directive, so their nullability follows the project setting. The
 * Description texts are what explain each field to the caller.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GalviZa.Manager.BusinessLogic.MCP.Dtos;

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.SAML.Sections.Update
{
    /// <summary>
    /// Each endpoint kind pairs one default string with a full list, for ACS, SLO and artifact
    /// resolution; ARS entries use the separate SamlArsEndpointMcpDto type.
    /// </summary>
    public class UpdateSamlEndpointsMcpDto
    {
        [Description("Use to change the default ACS endpoint used when this service provider has more than one available")]
        public string DefaultAcsEndpoint { get; set; }
        
        [Description("Use to set the list of ACS endpoints available to this service provider. This ist is used to check that the 'AssertionConsumerServiceURL' in SAML protocol messages is valid for this service provider")]
        public List<SamlEndpointMcpDto> AcsEndpoints { get; set; }
        
        [Description("Use to change the default SLO endpoint used when this service provider has more than one available")]
        public string DefaultSloEndpoint { get; set; }
        
        [Description("Use to set the list of SLO endpoints available to this service provider. This ist is used to check that the 'Destination' in SAML protocol messages is valid for this service provider")]
        public List<SamlEndpointMcpDto> SloEndpoints { get; set; }

        [Description("Use to change the default Artifact Resolve Service endpoint used by the service provider")]
        public string DefaultArsEndpoint { get; set; }
        
        [Description("Use to set the list of Artifact Resolve Service (ARS) endpoints used by the service to resolve SAML artifacts when received directly at the service provider's ACS endpoint")]
        public List<SamlArsEndpointMcpDto> ArsEndpoints { get; set; }
    }
}

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.SAML.Sections.Update
{
    public class UpdateSamlRequestMcpDto
    {
        /// <summary>
        /// RequireRequestDestination and RequireSignedArtifactResolveRequests are plain bools, so
        /// an omitted value becomes false rather than absent, unlike the nullable flags in
        /// UpdateSamlResponseMcpDto.
        /// </summary>
        [Description("Use to change if the Request Destination is required to be check when signing-on users to this service provider")]
        public bool RequireRequestDestination { get; set; }

        /// <summary>
        /// A free string; the three values named in the description are not checked by this type.
        /// </summary>
        [Description("Use to change if authentication requests from this service provider are required to be signed. Allowed Values: 'Always', 'HttpRedirect' or 'Never'")]
        public string RequireAuthenticationRequestSigned { get; set; }

        [Description("Use to change if Artifact Resolution Requests from this service provider are required to be signed")]
        public bool RequireSignedArtifactResolveRequests { get; set; }
    }
}

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.SAML.Sections.Update
{
    public class UpdateSamlResponseMcpDto
    {
        /// <summary>
        /// All three response flags are nullable, so a caller can change one and leave the others
        /// absent.
        /// </summary>
        [Description("Use to change if SAML Assertions in SAML Responses issued to this service provider should be signed. Currently one of SignResponse or SignAssertions must be set")] 
        public bool? SignAssertions { get; set; }
        
        [Description("Use to change if SAML Assertions in SAML Responses issued to this service provider should be encrypted. For adequate security you should either set this to true or use Transport Level Security (e.g. TLS) when using this binding type")]
        public bool? EncryptAssertions { get; set; }
        
        [Description("Use to change if SAML Artifact Resolve Responses sent to this service provider are required to be signed")]
        public bool? RequireSignedArtifactResponses { get; set; }
    }
}
