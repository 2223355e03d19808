/*
 * Configures the Entity Framework Core model for the identity schema. A single extension on
 * ModelBuilder sets up relationships, indexes and tables for the user type, roles, claims, claim
 * types, enum claim values and user tokens. It returns the same builder so that further
 * configuration can chain. Index names are set through a private helper.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace GalviZa.Identity.Extensions;

public static class ModelBuilderExtensions
{
    public static ModelBuilder AddGalviZaSchema<TUser>(this ModelBuilder modelBuilder) where TUser : GalviZaUser
    {
        modelBuilder.Entity<TUser>(user =>
        {
            user.HasMany(u => u.Roles).WithOne()
                .HasForeignKey(ur => ur.UserId)
                .IsRequired();

            user.HasMany(u => u.Tokens).WithOne()
                .HasForeignKey(ut => ut.UserId)
                .IsRequired();

            // Claims and logins are deleted with their user. The Roles and Tokens relationships
            // above set no delete behavior, so they keep the provider default.
            user.HasMany(u => u.Claims).WithOne()
                .HasForeignKey(uc => uc.UserId)
                .IsRequired()
                .OnDelete(DeleteBehavior.Cascade);

            user.HasMany(u => u.Logins).WithOne()
                .HasForeignKey(ul => ul.UserId)
                .IsRequired()
                .OnDelete(DeleteBehavior.Cascade);

            user.Property(u => u.NormalizedFirstName).HasMaxLength(256);
            user.Property(u => u.NormalizedLastName).HasMaxLength(256);

            user.HasIndex(u => u.NormalizedFirstName).HasNameInternal("FirstNameIndex");
            user.HasIndex(u => u.NormalizedLastName).HasNameInternal("LastNameIndex");
            // A filter on IsBlocked alone can use this index's leading column, while a filter on
            // IsDeleted alone needs the reversed index below.
            user.HasIndex(u => new { u.IsBlocked, u.IsDeleted }).HasNameInternal("CountIndex");
            user.HasIndex(u => new { u.IsDeleted, u.IsBlocked }).HasNameInternal("CountIndexReversed"); // DB index can be leveraged from left to right.
        });

        modelBuilder.Entity<GalviZaRole>(role =>
        {
            role.HasMany(r => r.Users).WithOne(ur => ur.Role).HasForeignKey(ur => ur.RoleId).IsRequired()
                .OnDelete(DeleteBehavior.Cascade);
            role.HasMany(r => r.Claims).WithOne().HasForeignKey(rc => rc.RoleId).IsRequired()
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<GalviZaClaim>(claim =>
        {
            // Joining on Name makes it an alternate key, so claim type names must be unique and
            // every claim's ClaimType must match an existing name.
            claim.HasOne(c => c.ClaimTypeNav).WithMany(ct => ct.Claims).HasForeignKey(c => c.ClaimType).HasPrincipalKey(ct => ct.Name) //join on name
                .IsRequired();
        });

        modelBuilder.Entity<GalviZaClaimType>(claimType =>
        {
            claimType.ToTable("AspNetClaimTypes");
            claimType.HasKey(ct => ct.Id);
            claimType.Property(ct => ct.Id).ValueGeneratedOnAdd();
            // The unique index stops two claim types from sharing a normalized name.
            claimType.HasIndex(ct => ct.NormalizedName).HasNameInternal("ClaimTypeNameIndex").IsUnique();
            // Updates fail if ConcurrencyStamp changed since the row was read.
            claimType.Property(ct => ct.ConcurrencyStamp).IsConcurrencyToken();
            claimType.Property(ct => ct.Name).HasMaxLength(256).IsRequired();
            claimType.Property(ct => ct.NormalizedName).HasMaxLength(256);
            claimType.Property(ct => ct.UserEditable).HasDefaultValue(false);
        });

        modelBuilder.Entity<GalviZaEnumClaimTypeValue>(b =>
        {
            // The composite key allows each value only once per claim type.
            b.HasKey(ctv => new { ctv.ClaimTypeId, ctv.Value });
        });

        modelBuilder.Entity<IdentityUserToken<string>>(token =>
        {
            token.ToTable("AspNetUserTokens");
            // A user holds one token per provider and token name.
            token.HasKey(l => new { l.UserId, l.LoginProvider, l.Name });
        });
        return modelBuilder;
    }

    /// <summary>
    /// Returns the builder so index configuration can continue chaining.
    /// </summary>
    private static IndexBuilder HasNameInternal(this IndexBuilder builder, string name)
    {
        builder.HasDatabaseName(name);
        return builder;
    }
}
