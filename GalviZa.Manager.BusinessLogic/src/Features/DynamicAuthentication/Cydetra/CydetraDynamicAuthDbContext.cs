/*
 * Entity Framework Core context that stores identity provider schemes in a single table keyed by
 * Name, with HandlerType and Options both required. The options come from dependency injection.
 */
using GalviZa.Manager.BusinessLogic.Entities;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra
{
    public class CydetraDynamicAuthDbContext: DbContext
    {
        public CydetraDynamicAuthDbContext(DbContextOptions<CydetraDynamicAuthDbContext> options): base(options) { }
        
        public DbSet<CydetraIdentityProviderEntity> Schemes { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<CydetraIdentityProviderEntity>(scheme =>
            {
                // Name is the primary key, so two schemes cannot share a name and lookups by name
                // find at most one row.
                scheme.HasKey(x => x.Name);
                scheme.Property(x => x.HandlerType).IsRequired();
                scheme.Property(x => x.Options).IsRequired();
            });
            base.OnModelCreating(modelBuilder);
        }
    }
}
