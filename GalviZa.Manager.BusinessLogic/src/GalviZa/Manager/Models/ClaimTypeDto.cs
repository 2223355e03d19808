namespace GalviZa.Manager.Models
{
    /// <summary>
    /// A stored claim type: the creation fields with its id and reserved flag.
    /// </summary>
    public class ClaimTypeDto : CreateClaimTypeDto
    {
        public string Id { get; set; }
        public bool Reserved { get; set; }
    }
}
