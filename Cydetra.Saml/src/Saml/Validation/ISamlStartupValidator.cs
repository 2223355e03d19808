using System.Security.Cryptography;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.Validation;

/// <summary>
/// Checks the identity provider's configuration when the pipeline is built.
/// </summary>
public interface ISamlStartupValidator
{
    Task Validate(IServiceProvider services);
}

/// <summary>
/// Fails at startup when no service provider store is registered, or when the signing key's
/// private key can't be used.
/// </summary>
public class SamlStartupValidator : ISamlStartupValidator
{
    private readonly ILogger<ISamlStartupValidator> logger;

    public SamlStartupValidator(ILogger<ISamlStartupValidator> logger)
    {
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task Validate(IServiceProvider services)
    {
        // A scope, so that scoped stores and key services can be resolved from the root provider.
        using var scope = services.GetRequiredService<IServiceScopeFactory>().CreateScope();

        if (scope.ServiceProvider.GetService<IServiceProviderStore>() == null)
        {
            const string message = "No storage mechanism for SAML service providers specified. Use the 'AddInMemoryServiceProviders' extension method to register a development version.";
            logger.LogCritical(message);
            throw new InvalidOperationException(message);
        }

        var keyService = scope.ServiceProvider.GetService<ISamlKeyService>();
        var credentials = keyService == null ? null : await keyService.GetSigningCredentials();
        try
        {
            // Reading PrivateKey throws when the certificate's key can't be used.
            _ = (credentials?.Key as X509SecurityKey)?.PrivateKey;
        }
        catch (CryptographicException)
        {
            logger.LogCritical("Invalid signing key type. Unable to find private key.");
            throw new InvalidOperationException("Invalid signing key type. Unable to find private key.");
        }
    }
}
