/*
 * Applies all pending EF Core migrations for a given DbContext, using a command timeout read once
 * from configuration at construction.
 */
using GalviZa.Manager.BusinessLogic.Configuration;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.UI.DatabaseTools.MigrationRunner
{
    public class DatabaseMigrator : IDatabaseMigrator
    {
        private readonly int timeoutInSeconds;
        public DatabaseMigrator(IAdminUIConfiguration configuration)
        {
            ArgumentNullException.ThrowIfNull(configuration);
            timeoutInSeconds = configuration.TimeOutLengthInSeconds;
        }

        public void RunMigration(DbContext dbContext)
        {
            if (dbContext == null)
            {
                throw new ArgumentNullException(nameof(dbContext));
            }
            // Zero or a negative value leaves the provider's default command timeout in place; a
            // value of 300 lets each migration command run for up to five minutes.
            if (timeoutInSeconds > 0)
            {
                dbContext.Database.SetCommandTimeout(timeoutInSeconds);
            }
            dbContext.Database.Migrate();
        }
    }
}
