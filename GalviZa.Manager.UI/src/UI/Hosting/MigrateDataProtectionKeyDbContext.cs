using GalviZa.Manager.UI.Extensions;
using GalviZa.Shared.DbContexts;

using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.UI.Hosting;

/// <summary>
/// A DbContext for use in database migrations. Dev and Ops tasks only - not for runtime
/// </summary>
public class MigrateDataProtectionKeyDbContext : DataProtectionKeyDbContext
{
    /// <summary>
    /// Options come only from the migration options factory, so that factory must be available;
    /// this context accepts no DbContextOptions directly.
    /// </summary>
    public MigrateDataProtectionKeyDbContext(IMigrationDbContextOptionsFactory<DataProtectionKeyDbContext> migrationDbContextOptionsFactory)
        : base(migrationDbContextOptionsFactory.Create(factory => factory.CreateDataProtectionConnection(true)))
    {

    }
}
