using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.MigrationRunner;

/// <summary>
/// Any exception thrown while connecting reaches the caller; the boolean result is ignored.
/// </summary>
public class ConnectionTester : IConnectionTester
{
    public void TestConnection(DbContext dbContext)
    {
        dbContext.Database.CanConnect();
    }
}
