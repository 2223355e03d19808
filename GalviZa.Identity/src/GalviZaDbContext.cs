using GalviZa.Identity.Extensions;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace GalviZa.Identity;

/// <summary>
///     The IdentityServer4 microsoft EntityFrameworkCore database context.
/// </summary>
public class GalviZaDbContext : GalviZaDbContext<GalviZaUser>
{
    /// <inheritdoc />
    public GalviZaDbContext(DbContextOptions<GalviZaDbContext> options) : base(options)
    {
    }
}

/// <summary>
///     The IdentityServer4 microsoft EntityFrameworkCore database context.
/// </summary>
/// <typeparam name="TUser">IApplicationUser.</typeparam>
public class GalviZaDbContext<TUser> : IdentityDbContext<TUser, GalviZaRole, string,
    GalviZaClaim,
    GalviZaUserRole, IdentityUserLogin<string>, IdentityRoleClaim<string>, IdentityUserToken<string>>
    where TUser : GalviZaUser
{
    /// <inheritdoc />
    public GalviZaDbContext(DbContextOptions options) : base(options)
    {
    }

    /// <inheritdoc />
    public GalviZaDbContext(DbContextOptions<GalviZaDbContext<TUser>> options) : base(options)
    {
    }

    /// <summary>
    ///     Gets or sets the identity claim types.
    /// </summary>
    public DbSet<GalviZaClaimType> ClaimTypes { get; set; }

    /// <summary>
    ///     Gets or sets the enum claim type values.
    /// </summary>
    public DbSet<GalviZaEnumClaimTypeValue> EnumClaimTypeAllowedValues { get; set; }


    /// <inheritdoc />
    protected override void OnModelCreating(ModelBuilder builder)
    {
        // The base call must run first so the standard Identity tables exist before the
        // GalviZa schema adds to or changes them.
        base.OnModelCreating(builder);

        // The schema is built for TUser, so a derived user type gets its mapping from the same
        // method.
        builder.AddGalviZaSchema<TUser>();
    }

    /// <inheritdoc />
    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        // SQLite can't compare DateTimeOffset values (the locked-out users report filters on
        // LockoutEnd): they are kept in the text form SQLite stores them in and compared as text.
        if (Database.ProviderName == "Microsoft.EntityFrameworkCore.Sqlite")
        {
            configurationBuilder.Properties<DateTimeOffset>().HaveConversion<DateTimeOffsetToStringConverter>();
        }
    }
}
