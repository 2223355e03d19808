/*
 * Loads one X.509 certificate from a resource embedded in this assembly and hands out its RSA
 * public key. The certificate is built once in the constructor, and every later key request reuses
 * it.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Authentication;

namespace IdentityServer4.Saml.Certificate
{
    public class EmbeddedCertificateStore : ICertificateStore
    {
        private readonly X509Certificate2 cert;

        public EmbeddedCertificateStore()
        {
            Assembly assembly = typeof(EmbeddedCertificateStore).Assembly;
            // Resource paths are case sensitive
            var resourcePath = assembly.GetManifestResourceNames()
                .Single(rn => rn.EndsWith(".gateway.cer"));

            // The resource name comes from Single, which throws unless exactly one name ends with
            // ".gateway.cer". The stream is disposed as soon as its bytes are copied into the
            // certificate.
            using (Stream stream = assembly.GetManifestResourceStream(resourcePath))
            {
                cert = new X509Certificate2(ReadStream(stream));
            }
        }

        public System.Security.Cryptography.RSA GetPublicKey()
        {
            return cert.GetRSAPublicKey();
        }

        public System.Security.Cryptography.RSA GetPrivateKey()
        {
            throw new System.NotImplementedException();
        }


        /// <summary>
        /// Copies the stream into a byte array in 16 KB chunks until Read returns 0, so the
        /// stream's length need not be known.
        /// </summary>
        static byte[] ReadStream(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }

                return ms.ToArray();
            }
        }
    }
}
