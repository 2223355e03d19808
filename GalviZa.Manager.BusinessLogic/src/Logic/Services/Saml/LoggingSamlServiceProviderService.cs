/*
 * Decorator over another IConfigureSamlServiceProvider that forwards each call unchanged and adds
 * error handling. Every public method hands its call as a lambda to ExecuteAndLogIfException. That
 * method awaits the call and, on any exception, logs it under the calling member's name. It then
 * rethrows the error, wrapped in ConfigureSamlServiceProviderException unless it already is one,
 * so callers only ever see that exception family. The generic parameter T only selects the logger
 * category.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using GalviZa.Manager.Models.SAML;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Saml
{
    public class LoggingSamlServiceProviderService<T> : IConfigureSamlServiceProvider
    {
        private IConfigureSamlServiceProvider samlServiceProviderService;
        private ILogger<T> logger;

        public LoggingSamlServiceProviderService(IConfigureSamlServiceProvider configureSamlServiceProvider, ILogger<T> logger)
        {
            this.samlServiceProviderService = configureSamlServiceProvider;
            this.logger = logger;
        }

        public Task<ISamlServiceProvider> FindServiceProviderByClientDbId(string extendedClientDbId)
        {
            return ExecuteAndLogIfException(
                () => samlServiceProviderService.FindServiceProviderByClientDbId(extendedClientDbId));
        }

        public Task<SamlServiceProviderUpdateResult> UpdateServiceProviderForClient(
            ServiceProviderUpdateRequest serviceProviderUpdateRequest)
        {
            return ExecuteAndLogIfException(() =>
                samlServiceProviderService.UpdateServiceProviderForClient(serviceProviderUpdateRequest));
        }

        public Task<CertificateUpdateResult> SetEncryptionCertificate(string extendedClientDbId, X509Certificate2 certificate)
        {
            return ExecuteAndLogIfException(() =>
                samlServiceProviderService.SetEncryptionCertificate(extendedClientDbId, certificate));
        }

        public Task<AddCertificateResult> AddSigningCertificate(string extendedClientDbId, X509Certificate2 certificate)
        {
            return ExecuteAndLogIfException(() =>
                samlServiceProviderService.AddSigningCertificate(extendedClientDbId, certificate));
        }

        public Task<AddCertificateResult> AddSigningCertificates(string extendedClientDbId, List<X509Certificate2> certificates)
        {
            return ExecuteAndLogIfException(() =>
                samlServiceProviderService.AddSigningCertificates(extendedClientDbId, certificates));
        }

        public Task<RemoveCertificateResult> RemoveSigningCertificate(string extendedClientDbId, string thumbprint)
        {
            return ExecuteAndLogIfException(() =>
                samlServiceProviderService.RemoveSigningCertificate(extendedClientDbId, thumbprint));
        }

        public Task<RemoveCertificateResult> RemoveEncryptionCertificate(string extendedClientDbId)
        {
            return ExecuteAndLogIfException(() =>
                samlServiceProviderService.RemoveEncryptionCertificate(extendedClientDbId));
        }

        /// <summary>
        /// Errors already in the ConfigureSamlServiceProviderException family, including subclasses
        /// such as NoSuchSamlServiceProviderException, are returned unchanged, so callers can still
        /// catch the specific type. Anything else is wrapped with the original kept as the inner
        /// exception.
        /// </summary>
        private Exception LogAndWrapIfNeccessary(Exception error, [CallerMemberName] string methodName = "")
        {
            logger.LogError(error, "Exception from {MethodName}", methodName);

            return error is ConfigureSamlServiceProviderException
                ? error
                : new ConfigureSamlServiceProviderException("Error wrapped in " + methodName, error);
        }

        /// <summary>
        /// CallerMemberName captures the name of the public wrapper, for example
        /// SetEncryptionCertificate, because each wrapper calls this method directly.
        /// </summary>
        private async Task<TRet> ExecuteAndLogIfException<TRet>(Func<Task<TRet>> operation, [CallerMemberName] string methodName = "")
        {
            try
            {
                // Awaiting inside the try lets faults of the returned task reach the catch, not
                // only exceptions thrown synchronously.
                return await operation();
            }
            catch (Exception error)
            {
                // The captured name is passed on explicitly. Otherwise LogAndWrapIfNeccessary
                // would record ExecuteAndLogIfException as the method.
                throw LogAndWrapIfNeccessary(error, methodName);
            }
        }
    }
}
