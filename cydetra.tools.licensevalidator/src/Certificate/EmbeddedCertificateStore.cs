/*
 * Supplies the RSA public key of a certificate embedded in this assembly as a manifest resource.
 * The constructor reads the whole resource into bytes once and builds the certificate from them.
 * GetPublicKey extracts the key on each call, and no private key is offered.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;

namespace cydetra.tools.licensevalidator.Certificate
{
    public class EmbeddedCertificateStore : ICertificateStore
    {
        private readonly X509Certificate2 cert;
        
        public EmbeddedCertificateStore()
        {
            Assembly assembly = typeof(EmbeddedCertificateStore).Assembly;

            using (Stream stream = assembly.GetManifestResourceStream("cydetra.tools.licensevalidator.gateway.cer"))
            {
                cert = new X509Certificate2(ReadStream(stream));
            }
        }

        public RSA GetPublicKey()
        {
            // Each call yields a separate RSA object, so LicenseHandler.Verify can dispose it
            // after one check.
            return cert.GetRSAPublicKey();
        }

        public RSA GetPrivateKey()
        {
            throw new NotSupportedException();
        }
       
        private static byte[] ReadStream(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];

            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                // Copies in 16 KB chunks until Read returns 0, so streams that return fewer bytes
                // than asked are still read completely.
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }

                return ms.ToArray();
            }
        }

    }
}
