/*
 * Models a SAML service-provider client as one root object with four required sections (endpoints,
 * request, response, advanced) and an optional list of claim mappings. The section types are
 * declared in the Sections namespace further down this same file. Under #nullable enable, the ?
 * marks which values may be null, and members marked required must be set by every object
 * initializer.
 */
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.MCP.Dtos;
using GalviZa.Manager.BusinessLogic.MCP.Models.Client.SAML.Sections;
#nullable enable

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.SAML
{
    public class SamlMcpDto
    {
        public required SamlEndpointsMcpDto EndpointsSection { get; set; }

        public List<ClaimMappingMcpDto>? ClaimMappings { get; set; }

        public required SamlRequestMcpDto RequestSection { get; set; }

        public required SamlResponseMcpDto ResponseSection { get; set; }
        
        public required SamlAdvanceMcpDto AdvanceSection { get; set; }
    }
    
}

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.SAML.Sections
{
    public class SamlAdvanceMcpDto
    {
        public bool AllowIdPInitiatedSSO { get; set; } 
        public required string ArtifactDeliveryBindingType { get; set; }
        public string? NameIdentifierFormat { get; set; }
    }
}

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.SAML.Sections
{
    public class SamlEndpointsMcpDto
    {
        public string? DefaultAcsEndpoint { get; set; }
        /// <summary>
        /// Each endpoint list is paired with a Default...Endpoint string; both halves are nullable,
        /// so either can be absent on its own.
        /// </summary>
        public List<SamlEndpointMcpDto>? AcsEndpoints { get; set; }
        public string? DefaultSloEndpoint { get; set; }
        public List<SamlEndpointMcpDto>? SloEndpoints { get; set; }
        public string? DefaultArsEndpoint { get; set; }
        public List<SamlArsEndpointMcpDto>? ArsEndpoints { get; set; }
    }
}

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.SAML.Sections
{
    public class SamlRequestMcpDto
    {
        public bool RequireRequestDestination { get; set; }
        /// <summary>
        /// Unlike the bool flags beside it, this is a string; the update model's description lists
        /// 'Always', 'HttpRedirect' or 'Never' as its values.
        /// </summary>
        public string? RequireAuthenticationRequestSigned { get; set; }
        public bool RequireSignedArtifactResolveRequests { get; set; }
        public List<GalviZa.Manager.Models.SAML.CertificateDescriptionDTO>? SigningCertificates { get; set; }
    }
}

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.SAML.Sections
{
    public class SamlResponseMcpDto
    {
        public bool SignAssertions { get; set; }
        public bool EncryptAssertions { get; set; }
        public bool RequireSignedArtifactResponses { get; set; }
        public GalviZa.Manager.Models.SAML.CertificateDescriptionDTO? EncryptionCertificates { get; set; }
    }
}
