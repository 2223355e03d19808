/*
 * Configuration keys in the DataProtection:Protection section. The colons are the .NET
 * configuration path separator, so each key reads a nested setting.
 */
namespace GalviZa.Manager.BusinessLogic.Constants;

public static class ProtectionConfigKeys
{
    public const string Type = "DataProtection:Protection:Type";
    public const string Secret = "DataProtection:Protection:Secret";
    public const string Vault = "DataProtection:Protection:Vault";
    public const string ClientId = "DataProtection:Protection:ClientId";
}
