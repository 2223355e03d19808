using System.Collections.Generic;

namespace Cydetra.WsFederation.Models
{
    /// <summary>
    /// A WS-Federation relying party, identified by its realm.
    /// </summary>
    public class RelyingParty
    {
        public string Realm { get; set; }

        /// <summary>
        /// Token type issued to the relying party (a SAML 1.1 or 2.0 assertion); null for the
        /// server's default.
        /// </summary>
        public string TokenType { get; set; }

        public string SignatureAlgorithm { get; set; }

        public string DigestAlgorithm { get; set; }

        public string SamlNameIdentifierFormat { get; set; }

        /// <summary>
        /// Outgoing claim type by original claim type.
        /// </summary>
        public IDictionary<string, string> ClaimMapping { get; set; } = new Dictionary<string, string>();
    }
}
