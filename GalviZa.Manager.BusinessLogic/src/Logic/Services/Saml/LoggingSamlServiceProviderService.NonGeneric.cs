/*
 * Decorates another IConfigureSamlServiceProvider so that each operation is forwarded unchanged
 * and any exception it raises is logged before being rethrown. Each public method hands a lambda
 * to ExecuteAndLogIfException, which awaits it and, on failure, passes the error to
 * LogAndWrapIfNeccessary. That helper logs the error with the calling operation's name and then
 * either returns it as is, when it is already a ConfigureSamlServiceProviderException, or wraps it
 * in one.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using GalviZa.Manager.Models.SAML;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Saml;

public class LoggingSamlServiceProviderService : IConfigureSamlServiceProvider
{
    private IConfigureSamlServiceProvider configureSamlServiceProvider;
    private ILogger<SamlServiceProviderService> logger;

    public LoggingSamlServiceProviderService(IConfigureSamlServiceProvider configureSamlServiceProvider, ILogger<SamlServiceProviderService> logger)
    {
        this.configureSamlServiceProvider = configureSamlServiceProvider;
        this.logger = logger;
    }

    public Task<ISamlServiceProvider> FindServiceProviderByClientDbId(string extendedClientDbId)
    {
        return ExecuteAndLogIfException(() => configureSamlServiceProvider.FindServiceProviderByClientDbId(extendedClientDbId));
    }

    public Task<SamlServiceProviderUpdateResult> UpdateServiceProviderForClient(ServiceProviderUpdateRequest serviceProviderUpdateRequest)
    {
        return ExecuteAndLogIfException(() => configureSamlServiceProvider.UpdateServiceProviderForClient(serviceProviderUpdateRequest));
    }


    public Task<CertificateUpdateResult> SetEncryptionCertificate(string clientId, X509Certificate2 certificate)
    {
        return ExecuteAndLogIfException(() => configureSamlServiceProvider.SetEncryptionCertificate(clientId, certificate));        
    }

    public Task<AddCertificateResult> AddSigningCertificate(string clientId, X509Certificate2 certificate)
    {
        return ExecuteAndLogIfException(() => configureSamlServiceProvider.AddSigningCertificate(clientId, certificate));          
    }

    public Task<AddCertificateResult> AddSigningCertificates(string clientId, List<X509Certificate2> certificates)
    {
        return ExecuteAndLogIfException(() => configureSamlServiceProvider.AddSigningCertificates(clientId, certificates));
    }

    public Task<RemoveCertificateResult> RemoveSigningCertificate(string clientId, string thumbprint)
    {
        return ExecuteAndLogIfException(() => configureSamlServiceProvider.RemoveSigningCertificate(clientId, thumbprint));    
    }

    public Task<RemoveCertificateResult> RemoveEncryptionCertificate(string clientId)
    {
        return ExecuteAndLogIfException(() => configureSamlServiceProvider.RemoveEncryptionCertificate(clientId));    
    }

    /// <summary>
    /// The method name arrives explicitly from ExecuteAndLogIfException, so the log names the
    /// public operation rather than this helper or the executor.
    /// </summary>
    private Exception LogAndWrapIfNeccessary(Exception error, [CallerMemberName] string methodName = "")
    {
        logger.LogError(error, $"Exception from {methodName}");

        if(error is ConfigureSamlServiceProviderException)
            return error;

        // Any other exception type becomes the inner exception, so callers see a single exception
        // type while the original cause stays reachable.
        return new ConfigureSamlServiceProviderException($"Error wrapped in {methodName}", error);
    }

    /// <summary>
    /// The public methods pass no methodName, so CallerMemberName fills it with their own name, for
    /// example "AddSigningCertificate", which then flows into the log text.
    /// </summary>
    private async Task<T> ExecuteAndLogIfException<T>(Func<Task<T>> operation, [CallerMemberName] string methodName = "")
    {
        try
        {
            // The operation is awaited inside the try so that failures of the returned task, and
            // not only synchronous throws, reach the catch.
            return await operation();
        }
        catch(Exception e)
        {
            throw LogAndWrapIfNeccessary(e, methodName);
        }
    }
}
