using GalviZa.Manager.UI.DatabaseTools.TestConnection;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.MigrationRunner;

/// <summary>
/// Any exception thrown while connecting reaches the caller; the boolean result is ignored.
/// </summary>
public class ConnectionTester : IConnectionTester
{
    public void TestConnection(DbContext dbContext)
    {
        // CanConnect answers false rather than throwing; the runner reports a failure it catches.
        if (!dbContext.Database.CanConnect())
        {
            throw new InvalidOperationException("Cannot connect to the database");
        }
    }
}
