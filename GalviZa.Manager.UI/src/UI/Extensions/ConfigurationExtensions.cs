/*
 * Adds Azure Key Vault as a configuration source, using vault settings read from the sources added
 * so far. TryAddAzureKeyVault parses the vault value. It then picks default credential or
 * client-secret authentication, depending on whether a secret is set. It hands off to one of two
 * replaceable static delegates that do the actual registration.
 */
using System;
using Azure.Core;
using Azure.Identity;
using GalviZa.Manager.BusinessLogic.Exceptions;
using Microsoft.Extensions.Configuration;

namespace GalviZa.Manager.UI.Extensions;

using System.Linq;

public static class ConfigurationExtensions
{
    public static void TryAddAzureKeyVault(this IConfigurationBuilder builder)
    {
        // Builds a temporary configuration only to read the vault settings, so it reflects just
        // the sources registered before this call.
        var config = builder.Build();
        var rawVault = config["DataProtection:Protection:Vault"];
        Uri vault;
        Uri baseVaultUri;
        try
        {
            // A missing setting becomes an empty string, and parsing that throws
            // UriFormatException, a FormatException. So an absent setting and bad syntax both end
            // in the same exception.
            vault = new Uri(rawVault ?? "");
            // Keeps only scheme and authority. With one path segment "/t1" after the host,
            // Segments are "/" and "t1", so the length check below passes and "t1" becomes the
            // tenant id.
            baseVaultUri = new Uri(vault.GetLeftPart(UriPartial.Authority));
        }
        catch (FormatException e)
        {
            throw new KeyVaultUriMissingOrInvalidException("Failed to parse Vault URI", e);
        }

        var clientSecret = config["DataProtection:Protection:Secret"];
        if (string.IsNullOrEmpty(clientSecret)) //aka use default Managed Identity Authentication
        {
            // The false argument leaves interactive browser credentials out of the chain.
            var credential = new DefaultAzureCredential(false);
            AddKeyVaultDefault(builder, baseVaultUri, credential);
        }
        else
        {
            if (vault.Segments.Length != 2)
            {
                throw new KeyVaultUriMissingOrInvalidException($"Missing or extra values present in URI: '{vault}'");
            }

            var tenantId = vault.Segments.Last();

            var clientId = config["DataProtection:Protection:ClientId"];
            if (string.IsNullOrWhiteSpace(clientId))
            {
                throw new KeyVaultClientIdMissingOrInvalidException();
            }

            AddKeyVaultUsingSecret(builder, baseVaultUri, tenantId, clientId, clientSecret);
        }
    }
        
    /// <summary>
    /// These are public settable statics, so assigning either delegate changes how the vault is
    /// registered for the whole process.
    /// </summary>
    public static Action<IConfigurationBuilder, Uri, TokenCredential> AddKeyVaultDefault { get; set; } = (builder, vaultUri, tokenCred) =>
    {
        builder.AddAzureKeyVault(vaultUri, tokenCred);
    };

    public static Action<IConfigurationBuilder, Uri, string, string, string> AddKeyVaultUsingSecret { get; set; }
        = (builder, vaultUri, tenantId, clientId, clientSecret) =>
        {
            var clientSecretCredential = new ClientSecretCredential(tenantId, clientId, clientSecret);
            builder.AddAzureKeyVault(vaultUri, clientSecretCredential);
        };
}
