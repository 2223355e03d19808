using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Shared.DbContexts;

/// <summary>
/// Holds the console's data protection keys (one table, DataProtectionKeys), so that cookies and
/// tokens it protects survive a restart. The migration contexts and the per-engine contexts derive
/// from it.
/// </summary>
public class DataProtectionKeyDbContext : DbContext, IDataProtectionKeyContext
{
    public DataProtectionKeyDbContext(DbContextOptions options) : base(options)
    {
    }

    public DbSet<DataProtectionKey> DataProtectionKeys { get; set; }
}
