/*
 * Converts an import configuration into its service-layer form, copying each client's and
 * protected resource's settings and turning base64 certificate text into bytes. A null client or
 * protected-resource list stays null instead of becoming empty. Invalid base64 or a repeated
 * signing certificate stops the whole mapping with an ImportValidationFailedException that names
 * the resource.
 */
using System;
using System.Linq;
using GalviZa.Manager.BusinessLogic.Entities.Import;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators;

namespace GalviZa.Manager.Api.Mappers
{
    public class ImportConfigurationMapper : IImportConfigurationMapper
    {
        public ServiceImportConfiguration MapToServiceImportConfiguration(ImportConfiguration importConfiguration)
        {
            // Protected resources get secrets only and their certificates are never set, while
            // every client's certificates go through MapCertificates.
            return new ServiceImportConfiguration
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
                                                                                                      Secrets = pr.Secrets?.Select(secret => secret.ToService()).ToList()
                                                                                                  }).ToList()
                   };
        }

        /// <summary>
        /// Returns a new CertificatesAsBytes even when the client supplies no certificates, leaving
        /// its members as constructed.
        /// </summary>
        private CertificatesAsBytes MapCertificates(ResourceConfiguration clientResourceConfiguration)
        {
            var certificates = new CertificatesAsBytes();

            // The null-conditional access lets a client with no Certificates block skip decoding
            // instead of throwing a NullReferenceException.
            if (clientResourceConfiguration.Certificates?.EncryptionCertificate != null)
            {
                try
                {
                    certificates.EncryptionCertificate = Convert.FromBase64String(clientResourceConfiguration.Certificates.EncryptionCertificate);
                }
                catch
                {
                    // Any decode failure, such as a FormatException for invalid base64, is
                    // replaced by a validation error naming the client, and the original exception
                    // is not attached.
                    throw new ImportValidationFailedException($"Failed to validate encryption certificate for Client: {clientResourceConfiguration.ResourceId}");
                }
            }

            if (clientResourceConfiguration.Certificates?.SigningCertificates != null)
            {
                // Duplicates are found by exact string equality. For example, three entries where
                // two are identical give a Length of 3 but only 2 distinct values, so the method
                // throws.
                if (clientResourceConfiguration.Certificates.SigningCertificates.Length != clientResourceConfiguration.Certificates.SigningCertificates.Distinct().Count())
                {
                    throw new ImportValidationFailedException($"Duplicate signing certificate found in import configuration of: {clientResourceConfiguration.ResourceId}");
                }

                // A single try wraps the whole loop, so the first bad entry aborts the mapping and
                // the certificates decoded so far are discarded.
                try
                {
                    foreach (var signingCert in clientResourceConfiguration.Certificates.SigningCertificates)
                    {
                        var signingCertAsBytes = Convert.FromBase64String(signingCert);
                        // Decoded bytes are added in the same order as the input strings.
                        certificates.SigningCertificates.Add(signingCertAsBytes);
                    }
                }
                catch
                {
                    throw new ImportValidationFailedException($"Failed to validate signing certificate for Client: {clientResourceConfiguration.ResourceId}");
                }
            }

            return certificates;
        }
    }
}
