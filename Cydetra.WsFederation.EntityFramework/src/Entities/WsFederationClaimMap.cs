namespace Cydetra.WsFederation.EntityFramework.Entities
{
    /// <summary>
    /// One claim mapping of a relying party: OriginalClaimType is issued as NewClaimType.
    /// </summary>
    public class WsFederationClaimMap
    {
        public int Id { get; set; }

        public string OriginalClaimType { get; set; }

        public string NewClaimType { get; set; }

        public RelyingParty RelyingParty { get; set; }
    }
}
