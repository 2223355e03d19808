/*
 * Configures the EF Core model for the identity provider entity. Name is its primary key, and
 * HandlerType and Options are marked required, so the database rejects rows that lack them.
 */
using GalviZa.Manager.BusinessLogic.Entities.CydetraIdentityProvider;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;

public static class CydetraIdentityProviderModelBuilderExtensions
{
    public static void ConfigureCydetraIdentityProviderContext(this ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<CydetraIdentityProviderEntity>(scheme =>
        {
            scheme.HasKey(x => x.Name);
            scheme.Property(x => x.HandlerType).IsRequired();
            scheme.Property(x => x.Options).IsRequired();
        });
    }
}
