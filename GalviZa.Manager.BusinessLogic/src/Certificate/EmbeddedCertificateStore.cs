/*
 * Loads one X.509 certificate from a resource embedded in this assembly at construction and hands
 * out its RSA public key; no private key is available, so the store can only support verification.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;

namespace GalviZa.Manager.BusinessLogic.Certificate;

internal class EmbeddedCertificateStore : ICertificateStore
{
    private readonly X509Certificate2 cert;

    public EmbeddedCertificateStore()
    {
        var assembly = typeof(EmbeddedCertificateStore).Assembly;
        // Single throws unless exactly one resource name ends with the suffix, so zero or two
        // matches make construction fail.
        var endsWith = assembly
            .GetManifestResourceNames()
            .Single(rn => rn.EndsWith(".gateway.cer"));

        using (var stream = assembly.GetManifestResourceStream(endsWith))
        {
            if (stream == null) throw new NullReferenceException();

            cert = X509CertificateLoader.LoadCertificate(ReadStream(stream));
        }
    }

    public RSA GetPublicKey()
    {
        return cert.GetRSAPublicKey() ?? throw new NullReferenceException();
    }

    public RSA GetPrivateKey()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Copies the stream in 16 KB chunks until Read returns zero, then returns all bytes read.
    /// </summary>
    private static byte[] ReadStream(Stream input)
    {
        var buffer = new byte[16 * 1024];
        using var ms = new MemoryStream();
        int read;
        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            ms.Write(buffer, 0, read);
        return ms.ToArray();
    }
}
