/*
 * Creates a DbConnection for each of four stores: identity, audit records, data protection and
 * configuration.
 */
using System.Data.Common;

namespace GalviZa.Manager.BusinessLogic.Configuration.Database;

public interface IBaseDatabaseConnectionFactory
{
    /// <summary>
    /// Each method's migration flag defaults to false, so callers that omit it get the plain
    /// connection.
    /// </summary>
    DbConnection CreateIdentityConnection(bool migration = false);
    DbConnection CreateAuditRecordsConnection(bool migration = false);
    DbConnection CreateDataProtectionConnection(bool migration = false);
    DbConnection CreateConfigurationConnection(bool migration = false);
}
