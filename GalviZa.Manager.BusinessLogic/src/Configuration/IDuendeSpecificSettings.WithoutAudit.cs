/*
 * Connection strings and schema names for the Duende configuration and operational stores, a
 * stored-procedure schema prefix and the supported token types.
 */
namespace GalviZa.Manager.BusinessLogic.Configuration;

public interface IDuendeSpecificSettings
{
    string IdentityServerConnectionString { get; set; }
    string OperationalConnectionString { get; set; }
    string OperationalStoreSchemaName { get; set; }
    string ConfigurationStoreSchemaName { get; set; }
    string StoredProcedureSchemaPrefix { get; set; }
    AdminUiSupportedTokens AdminUiTokenTypes { get; set; }
}
