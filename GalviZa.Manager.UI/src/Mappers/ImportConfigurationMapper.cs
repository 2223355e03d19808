/*
 * Converts an import configuration into the service-layer form and decodes base64 certificate text
 * into bytes. Clients and protected resources are each projected to ServiceResourceConfiguration,
 * and their secrets go through ToService. Only clients get certificates, which come from
 * MapCertificates. A null input collection stays a null list and does not become an empty one.
 * Invalid certificate input stops the whole mapping with an ImportValidationFailedException that
 * names the resource.
 */
using GalviZa.Manager.BusinessLogic.Entities.Import;
using GalviZa.Manager.Api.Mappers;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators;
using System;
using System.Linq;

namespace GalviZa.Manager.Mappers
{
    public class ImportConfigurationMapper : IImportConfigurationMapper
    {
        public ServiceImportConfiguration MapToServiceImportConfiguration(ImportConfiguration importConfiguration)
        {
            // The ?. before each Select keeps a null Clients, ProtectedResources or Secrets as
            // null. ToList materialises the projections, so MapCertificates runs, and can throw,
            // during this call.
            var serviceImportConfiguration = new ServiceImportConfiguration
            {
                Clients = importConfiguration.Clients?.Select(client => new ServiceResourceConfiguration
                {
                    ResourceId = client.ResourceId,
                    UseExistingSecrets = client.UseExistingSecrets,
                    Secrets = client.Secrets?.Select(secret => secret.ToService()).ToList(),
                    UseExistingCertificates = client.UseExistingCertificates,
                    Certificates = MapCertificates(client)
                }).ToList(),
                ProtectedResources = importConfiguration.ProtectedResources?.Select(pr => new ServiceResourceConfiguration
                {
                    ResourceId = pr.ResourceId,
                    UseExistingSecrets = pr.UseExistingSecrets,
                    Secrets = pr.Secrets?.Select(secret => secret.ToService()).ToList(),
                }).ToList()
            };

            return serviceImportConfiguration;
        }

        /// <summary>
        /// Returns an empty CertificatesAsBytes when the client has no Certificates object. Each
        /// part is filled only when its own input is present, and signing certificates are appended
        /// to the list that the new object already holds.
        /// </summary>
        private CertificatesAsBytes MapCertificates(ResourceConfiguration clientResourceConfiguration)
        {
            var signingCertificates = new CertificatesAsBytes();
            if (clientResourceConfiguration.Certificates?.EncryptionCertificate != null)
            {
                // Any exception from decoding, such as a FormatException for text that is not
                // valid base64, is replaced by the import exception, and the original exception is
                // not kept.
                try
                {
                    signingCertificates.EncryptionCertificate = Convert.FromBase64String(clientResourceConfiguration.Certificates.EncryptionCertificate);
                }
                catch
                {
                    throw new ImportValidationFailedException($"Failed to validate encryption certificate for Client: {clientResourceConfiguration.ResourceId}");
                }
            }

            if (clientResourceConfiguration.Certificates?.SigningCertificates != null)
            {
                // Duplicates are found by comparing the count with the distinct count. For
                // example, three entries of which two are identical give 3 against 2. The
                // comparison is on the base64 text, so the same certificate written with different
                // whitespace is not caught here.
                if (clientResourceConfiguration.Certificates.SigningCertificates.Length !=
                    clientResourceConfiguration.Certificates.SigningCertificates.Distinct().Count())
                {
                    throw new ImportValidationFailedException($"Duplicate signing certificate found in import configuration of: {clientResourceConfiguration.ResourceId}");
                }

                // A single try covers the whole loop, so the first invalid entry aborts the
                // mapping and the message does not say which certificate failed.
                try
                {
                    foreach (var sc in clientResourceConfiguration.Certificates.SigningCertificates)
                    {
                        var certificateBytes = Convert.FromBase64String(sc);
                        signingCertificates.SigningCertificates.Add(certificateBytes);
                    }

                }
                catch
                {
                    throw new ImportValidationFailedException($"Failed to validate signing certificate for Client: {clientResourceConfiguration.ResourceId}");
                }
            }

            return signingCertificates;
        }
    }
}
