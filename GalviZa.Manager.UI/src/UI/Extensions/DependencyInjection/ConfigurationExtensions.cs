using System;
using System.Linq;
using Azure.Core;
using Azure.Identity;
using GalviZa.Manager.BusinessLogic.Exceptions;
using Microsoft.Extensions.Configuration;

namespace GalviZa.Manager.UI.Extensions.DependencyInjection;

/// <summary>
/// Extensions for the configuration of the app
/// </summary>
public static class ConfigurationExtensions
{
    /// <summary>
    /// Add the Azure Key vault to the configuration if it is configured in appsettings
    /// 
    /// Supports using default Credentials (can be thought of as Managed Identities)
    /// </summary>
    /// <param name="builder"></param>
    public static void TryAddAzureKeyVault(this IConfigurationBuilder builder)
    {
        // Builds the sources added so far, so only values already present in the builder can
        // configure the vault.
        var config = builder.Build();

        var vaultUriStringInConfig = config["DataProtection:Protection:Vault"];
        Uri keyIdentifier, vaultUri;
        
        try
        {
            // A missing setting becomes an empty string, so new Uri throws UriFormatException,
            // which derives from FormatException, and is rethrown as a vault URI error.
            keyIdentifier = new Uri(vaultUriStringInConfig ?? "");
            vaultUri = new Uri(keyIdentifier.GetLeftPart(UriPartial.Authority));
        }
        catch (FormatException e)
        {
            throw new KeyVaultUriMissingOrInvalidException("Failed to parse Vault URI", e);
        }

        var clientSecret = config["DataProtection:Protection:Secret"];
        // Without a secret, DefaultAzureCredential is used and the key path and client id are not
        // checked.
        if (string.IsNullOrEmpty(clientSecret))
        {
            var credentials = new DefaultAzureCredential(false);
            AddKeyVaultDefault(builder, vaultUri, credentials);
            
            return;
        }

        var segments = keyIdentifier.Segments;
        if (segments.Length != 2)
        {
            throw new KeyVaultUriMissingOrInvalidException(
                $"Missing or extra values present in URI: '{keyIdentifier.ToString()}'");
        }

        var keyName = segments.Last();
        var clientId = config["DataProtection:Protection:ClientId"];

        if (string.IsNullOrWhiteSpace(clientId))
        {
            throw new KeyVaultClientIdMissingOrInvalidException();
        }

        AddKeyVaultUsingSecret(builder, vaultUri, keyName, clientId, clientSecret);
    }

    /// <summary>
    /// Default Azure Key Vault Builder Action
    /// -- Uses default credentials if TenantId, ClientID and Secrets are null
    /// 
    /// (Can be overridden from test projects)
    /// </summary>
    /// <returns></returns>
    public static Action<IConfigurationBuilder, Uri, TokenCredential>
        AddKeyVaultDefault { get; set; } = (builder, vaultUri, tokenCred) =>
        builder.AddAzureKeyVault(vaultUri, tokenCred);

    /// <summary>
    /// Azure Key Vault Builder Action using tenant/client id and secret
    /// 
    /// (Can be overridden from test projects)
    /// </summary>
    /// <returns></returns>
    public static Action<IConfigurationBuilder, Uri, string, string, string>
        AddKeyVaultUsingSecret { get; set; } = (builder, vaultUri, tenantId, clientId, clientSecret) =>
        builder.AddAzureKeyVault(vaultUri, new ClientSecretCredential(tenantId, clientId, clientSecret));
}
