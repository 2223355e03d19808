/*
 * Tests the database connection behind a given EF Core DbContext.
 */
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.Api.MigrationRunner
{
    public interface IConnectionStringTester
    {
        void TestConnectionString(DbContext dbContext);
    }
}
