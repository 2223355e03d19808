using System.Data.Common;

namespace GalviZa.Manager.BusinessLogic.Configuration.Database;


/// <summary>
/// Gives separate connections for the configuration and operational databases, matching the two
/// connection strings in the settings. migration defaults to false.
/// </summary>
public interface IDuendeDbConnectionFactory: IBaseDatabaseConnectionFactory
{
 
    /// <summary>
    /// Creates a connection to the Identity Server
    /// </summary>
    DbConnection CreateIdentityServerConnection(bool migration = false);
    
    /// <summary>
    /// Creates a connection to the Operational Database
    /// </summary>
    DbConnection CreateOperationalConnection(bool migration = false);
}
