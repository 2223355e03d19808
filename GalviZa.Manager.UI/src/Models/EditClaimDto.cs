namespace GalviZa.Manager.Models
{
    /// <summary>
    /// A claim to change on a user or role: the claim with the old type and value is replaced by
    /// one with the new type and value.
    /// </summary>
    public class EditClaimDto
    {
        public string OldClaimType { get; set; }
        public string OldClaimValue { get; set; }
        public string NewClaimType { get; set; }
        public string NewClaimValue { get; set; }
    }
}
