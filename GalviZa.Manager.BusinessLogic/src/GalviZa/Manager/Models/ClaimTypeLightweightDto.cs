namespace GalviZa.Manager.Models
{
    /// <summary>
    /// A claim type in a list, without its allowed values.
    /// </summary>
    public class ClaimTypeLightweightDto : ClaimTypeDto
    {
    }
}
