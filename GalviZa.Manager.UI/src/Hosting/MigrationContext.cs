/*
 * Pairs a DbContext to be migrated with an IsDuende flag. Both values are fixed at construction.
 */
namespace GalviZa.Manager.Hosting
{
    using Microsoft.EntityFrameworkCore;

    public class MigrationContext
    {
        public bool IsDuende { get; }
        public DbContext DbContext { get; }

        public MigrationContext(DbContext dbContext, bool isDuende)
        {
            // A null context throws ArgumentNullException, so DbContext is never null.
            System.ArgumentNullException.ThrowIfNull(dbContext, nameof(dbContext));
            System.ArgumentNullException.ThrowIfNull(isDuende, nameof(isDuende));
            this.DbContext = dbContext;
            this.IsDuende = isDuende;
        }
    }
}
