/*
 * Holds WS-Federation relying party settings: realm, token type, signature and digest algorithms,
 * SAML name identifier format, and a string-to-string claim mapping table.
 */
using System.Collections.Generic;

namespace GalviZa.Manager.Models
{
    public class WsFedRelyingPartyDto
    {
        public string Realm { get; set; }
        public string TokenType { get; set; }
        public string SignatureAlgorithm { get; set; }
        public string DigestAlgorithm { get; set; }
        public string SamlNameIdentifierFormat { get; set; }
        public Dictionary<string, string> ClaimMappings { get; set; }
    }
}
