using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using GalviZa.Manager.BusinessLogic.Interfaces.Licensing;
using GalviZa.Manager.BusinessLogic.Logic.Services;

namespace GalviZa.Manager.BusinessLogic.Logic.Licensing
{
   /// <summary>
   /// Verifies licence signatures with the RSA public key from the certificate file at
   /// PublicKeyCertificatePath.
   /// </summary>
   public class DigitalSignature : IDigitalSignature
    {
        /// <summary>
        /// Gets or sets the public key certificate path.
        /// </summary>
        /// <value>
        /// The public key certificate path.
        /// </value>
        public string PublicKeyCertificatePath { get; set; }

        /// <summary>
        /// The signature logger
        /// </summary>
        private readonly ILogger<LicenseService> signatureLogger;

        /// <summary>
        /// The certificate
        /// </summary>
        private X509Certificate2 certificate;

        /// <summary>
        /// Initializes a new instance of the <see cref="DigitalSignature"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="optionsAccessor">The options accessor.</param>
        public DigitalSignature(ILogger<LicenseService> logger, IOptions<LicensingOptions> optionsAccessor)
        {
            // The path is read once from options. Setting the property later changes which file
            // the next verification reads.
            PublicKeyCertificatePath = optionsAccessor.Value.CertificatePath;
            signatureLogger = logger;
        }

        /// <summary>
        /// Assigns the certificate.
        /// </summary>
        /// <exception cref="System.ArgumentException">\n Certificate is null</exception>
        private void AssignCertificate()
        {
            try
            {
                signatureLogger.LogInformation($"\n\n{"Certificate Path is: "} {PublicKeyCertificatePath}\n\n");
                // The certificate file is loaded again on every verification, so replacing the
                // file takes effect without a restart. A missing or unreadable file throws, and
                // the exception is logged and rethrown.
                certificate = new X509Certificate2(PublicKeyCertificatePath);
                if (certificate == null)
                {
                    throw new ArgumentException("\n Certificate is null");
                }
            }
            catch (Exception e)
            {
                signatureLogger.LogError("\nIssue when reading the public certificate file \n" + e);
                throw;
            }
        }

        /// <summary>
        /// Verifies the signature of the license.
        /// </summary>
        /// <param name="dataToVerify">The data to verify.</param>
        /// <param name="signedData">The signed data.</param>
        /// <returns></returns>
        public bool VerifySignature(byte[] dataToVerify, byte[] signedData)
        {
            try
            {
                AssignCertificate();

                // The certificate must hold an RSA key.
                using (RSA rsa = certificate.GetRSAPublicKey())
                {
                    // SHA-512 with PKCS#1 v1.5 padding must match the scheme used by the signer. A
                    // mismatch returns false rather than throwing.
                    return rsa.VerifyData(dataToVerify, signedData, HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1);
                }
            }
            catch (CryptographicException e)
            {
                signatureLogger.LogError(e.Message);
                throw;
            }
            catch (Exception e)
            {
                signatureLogger.LogError(e.Message);
                throw;
            }
        }
    }
}
