using Microsoft.AspNetCore.Identity;

namespace GalviZa.Identity;

/// <inheritdoc />
public class GalviZaUserStore : GalviZaUserStore<GalviZaUser>
{
    /// <inheritdoc />
    public GalviZaUserStore(GalviZaDbContext context,
        IdentityErrorDescriber describer = null) : base(context, describer)
    {
    }
}
