using Microsoft.AspNetCore.Identity;

namespace GalviZa.Identity;

/// <inheritdoc />
public class GalviZaUserRole : IdentityUserRole<string>
{
    /// <inheritdoc />
    public GalviZaRole Role { get; set; }
}
