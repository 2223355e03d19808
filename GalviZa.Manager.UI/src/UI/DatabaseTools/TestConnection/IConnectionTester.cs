/*
 * Tests the connection behind an Entity Framework DbContext, and returns nothing.
 */
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.UI.DatabaseTools.TestConnection;

public interface IConnectionTester
{
    void TestConnection(DbContext dbContext);
}
