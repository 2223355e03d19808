/*
 * Creates connections to the IdentityServer store and the operational store, each optionally for
 * migration.
 */
using System.Data.Common;

namespace GalviZa.Manager.BusinessLogic.Configuration.Database;

public interface IDuendeDbConnectionFactory : IBaseDatabaseConnectionFactory
{
    DbConnection CreateIdentityServerConnection(bool migration = false);
    DbConnection CreateOperationalConnection(bool migration = false);
}
