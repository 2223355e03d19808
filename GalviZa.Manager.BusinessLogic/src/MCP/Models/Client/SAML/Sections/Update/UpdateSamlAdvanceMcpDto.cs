using System.ComponentModel;

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.SAML.Sections.Update
{
    /// <summary>
    /// Update model for SAML advanced settings; null members are left unchanged.
    /// </summary>
    public class UpdateSamlAdvanceMcpDto
    {
        [Description("Use to change if IdP initiated SSO is allowed for this client")]
        public bool? AllowIdPInitiatedSSO { get; set; }
        
        /// <summary>
        /// Free text; 'POST' and 'redirect' are listed but not enforced.
        /// </summary>
        [Description("Use to change the artifact delivery binding type. This is how the artifact is delivered via the front channel. Options are: 'POST' or 'redirect'")]
        public string ArtifactDeliveryBindingType { get; set; }

        [Description("Use to change the NameID format sent in the SAML assertions. Controls how the users at identity providers are mapped to users at service providers during single sign-on")]
        public string? NameIdentifierFormat { get; set; }
    }
}
