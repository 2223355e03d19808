using System.Collections.Generic;

namespace Cydetra.WsFederation.EntityFramework.Entities
{
    /// <summary>
    /// Stored relying party; the console links it to a client through Realm = ClientId.
    /// </summary>
    public class RelyingParty
    {
        public int Id { get; set; }

        public string Realm { get; set; }

        public string? TokenType { get; set; }

        public string? SignatureAlgorithm { get; set; }

        public string? DigestAlgorithm { get; set; }

        public string? SamlNameIdentifierFormat { get; set; }

        public List<WsFederationClaimMap> ClaimMapping { get; set; }
    }
}
