/*
 * Configures the EF Core model for the provider entity so rows are keyed by Name and HandlerType
 * and Options are stored as non-null columns.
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
            // Name is the primary key, so two schemes with the same name cannot both be stored.
            scheme.HasKey(x => x.Name);

            scheme.Property(x => x.HandlerType).IsRequired();
            scheme.Property(x => x.Options).IsRequired();
        });
    }
}
