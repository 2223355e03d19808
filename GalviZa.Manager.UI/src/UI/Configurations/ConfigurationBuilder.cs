/*
 * Supplies a configuration-builder step that adds Azure Key Vault as a configuration source when
 * data protection is set to use a key vault. The step builds the sources added so far into a
 * temporary root only to read the DataProtection:Protection settings. It then calls one of two
 * replaceable delegates: the vault-only overload when no secret is configured, or the client id
 * and secret overload when one is.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters;
using Microsoft.Extensions.Configuration;

namespace GalviZa.Manager.UI.Configurations;

public class ConfigurationBuilder
{

    public class ProtectionConfigKeys
    {
        public const string Type = "DataProtection:Protection:Type";
        public const string Secret = "DataProtection:Protection:Secret";
        public const string Vault = "DataProtection:Protection:Vault";
        public const string ClientId = "DataProtection:Protection:ClientId";
    }
    
    public static Action<IConfigurationBuilder> AdminUIConfigurationBuilder()
    {
        return builder =>
        {
            // Only sources already on the builder are seen here, so these settings must come from
            // a source added before this step runs.
            var root = builder.Build();
            
            var protectionType = root["DataProtection:Protection:Type"];

            // The comparison is exact and case-sensitive; any other or missing Type adds no
            // source.
            if (protectionType == "KeyVault")
            {
                // vault with secret not setup
                if (string.IsNullOrEmpty( root["DataProtection:Protection:Secret"]))
                {
                    AddKeyVaultForServicePrinciple(builder, root["DataProtection:Protection:Vault"]);
                }
                else
                {
                    AddKeyVaultUsingSecret(builder, root["DataProtection:Protection:Vault"], root["DataProtection:Protection:ClientId"], root["DataProtection:Protection:Secret"]);
                }
            }
        };
    }
    
    public static Action<IConfigurationBuilder, string> AddKeyVaultForServicePrinciple { get; set; } = (builder, vault)  =>
    {
        builder.AddAzureKeyVault(vault);
    };
    
    public static Action<IConfigurationBuilder, string, string, string> AddKeyVaultUsingSecret { get; set; }  = (builder, vault, clientId, secret) =>
    {
        builder.AddAzureKeyVault(vault, clientId, secret);
    };
}
