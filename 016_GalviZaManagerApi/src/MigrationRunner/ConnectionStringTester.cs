using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.Api.MigrationRunner
{
    public class ConnectionStringTester : IConnectionStringTester
    {
        public void TestConnectionString(DbContext dbContext)
        {
            // The boolean result is discarded; a failure is only reported when CanConnect throws.
            dbContext.Database.CanConnect();
        }
    }
}
