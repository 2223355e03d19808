using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.Api.MigrationRunner
{
    public class ConnectionStringTester : IConnectionStringTester
    {
        public void TestConnectionString(DbContext dbContext)
        {
            // A failure is reported when CanConnect throws or returns false.
            if (!dbContext.Database.CanConnect())
            {
                throw new System.InvalidOperationException("Unable to connect to the database using the configured connection string.");
            }
        }
    }
}
