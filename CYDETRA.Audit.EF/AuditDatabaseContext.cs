using Microsoft.EntityFrameworkCore;

namespace CYDETRA.Audit.EF;

/// <summary>
/// The audit database: one table of recorded events. The program's migration contexts derive from
/// it, one per database engine, and configure the provider through the options they pass.
/// </summary>
public class AuditDatabaseContext : DbContext
{
    public AuditDatabaseContext(DbContextOptions<AuditDatabaseContext> options) : base(options)
    {
    }

    public DbSet<AuditEntry> AuditEntries { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        modelBuilder.Entity<AuditEntry>(entry =>
        {
            entry.ToTable("AuditEntries");
            entry.HasKey(x => x.Id);
            entry.Property(x => x.Id).ValueGeneratedOnAdd();
            entry.Property(x => x.When).IsRequired();
            entry.Property(x => x.Source).IsRequired();
            entry.Property(x => x.Action).IsRequired();
            entry.Property(x => x.ResourceType).IsRequired();
            entry.Property(x => x.Succeeded).IsRequired();
            // Every query is bounded by time, so that is the index.
            entry.HasIndex(x => x.When);
        });
    }
}
