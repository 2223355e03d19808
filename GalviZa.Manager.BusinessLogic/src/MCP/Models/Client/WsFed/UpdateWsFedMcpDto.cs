/*
 * Gives four replacement strings for a WS-Federation client's token type, signature algorithm,
 * digest algorithm and NameID format; the allowed options appear only in the Description texts, so
 * this type does not check them.
 */
using System.ComponentModel;

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client.WsFed
{
    [Description("Model to update WS-Federation client settings.")]
    public class UpdateWsFedMcpDto
    {
        [Description("Use to change the token type issued by the WS-Federation client. Options are: 'default', 'SAML1.0' or 'SAML2.0'.")]
        public string TokenType { get; set; }

        [Description("Use to change the signature algorithm used by the WS-Federation client. Options are: 'default', 'RSA-SHA256', 'RSA-SHA384' or 'RSA-SHA512'.")]
        public string SignatureAlgorithm { get; set; }

        [Description("Use to change the digest algorithm used by the WS-Federation client. Options are: 'default', 'SHA256', 'SHA384' or 'SHA512'.")]
        public string DigestAlgorithm { get; set; }

        [Description("Use to change the SAML NameID format used by the WS-Federation client.")]
        public string SamlNameIdFormat { get; set; }
    }
}
