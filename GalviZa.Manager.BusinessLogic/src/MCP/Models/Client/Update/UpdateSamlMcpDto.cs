/*
 * Bundles the five SAML update sections (endpoints, claim mappings, request, response and
 * advanced) into one input object; none is marked required, so any section can be left null.
 */
using System.ComponentModel;
using GalviZa.Manager.BusinessLogic.MCP.Models.Client.SAML.Sections.Update;

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update
{
    [Description("SAML SP Client Application Update Settings. To update the certificates, use the AdminUI website.")]
    public class UpdateSamlMcpDto
    {
        [Description("SAML Endpoints Section")]
        public UpdateSamlEndpointsMcpDto EndpointsSection { get; set; }

        [Description("SAML Claim Mappings Section")]
        public UpdateClaimMappingsMcpDto ClaimMappingsSection { get; set; }

        [Description("SAML Request Section")]
        public UpdateSamlRequestMcpDto RequestSection { get; set; }

        [Description("SAML Response Section")]
        public UpdateSamlResponseMcpDto ResponseSection { get; set; }

        [Description("SAML Advance Section")]
        public UpdateSamlAdvanceMcpDto AdvanceSection { get; set; }
    }
}
