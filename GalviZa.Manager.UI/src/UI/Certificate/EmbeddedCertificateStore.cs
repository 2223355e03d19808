/*
 * Loads a certificate embedded as a manifest resource when the store is constructed and hands out
 * its RSA public key. Asking for a private key always throws NotSupportedException.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace GalviZa.Manager.UI.Certificate;

internal class EmbeddedCertificateStore : ICertificateStore
{
    private readonly X509Certificate2 cert;

    public EmbeddedCertificateStore()
    {
        var assembly = typeof(EmbeddedCertificateStore).Assembly;
        // Single throws unless exactly one resource name ends with .gateway.cer, so zero or
        // several matches make construction fail.
        var resourceName = assembly.GetManifestResourceNames().Single(rn => rn.EndsWith(".gateway.cer"));

        using var resourceStream = assembly.GetManifestResourceStream(resourceName);

        cert = X509CertificateLoader.LoadCertificate(ReadStream(resourceStream));
    }

    public RSA GetPublicKey()
    {
        return cert.GetRSAPublicKey();
    }

    public RSA GetPrivateKey()
    {
        throw new NotSupportedException();
    }

    private static byte[] ReadStream(Stream input)
    {
        // Copies in 16 KiB chunks until Read returns 0 at end of stream, so resources of any size
        // are read whole.
        var buffer = new byte[16 * 1024];

        using (var ms = new MemoryStream())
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
