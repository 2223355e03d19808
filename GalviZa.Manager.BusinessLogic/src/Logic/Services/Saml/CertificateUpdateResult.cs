/*
 * Result objects that tie a SAML service provider to a certificate change. The update result
 * carries the old and new certificates through ChangeEvent, while the plain and add results carry
 * a single certificate.
 */
using System.Security.Cryptography.X509Certificates;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Saml
{
    public class CertificateUpdateResult : ChangeEvent<X509Certificate2>
    {
        public ISamlServiceProvider Client { get; }

        public CertificateUpdateResult(ISamlServiceProvider client, X509Certificate2 from, X509Certificate2 to) : base(from, to)
        {
            Client = client;
        }
    }

    public class CertificateResult
    {
        public X509Certificate2 Certificate { get; }
        public ISamlServiceProvider Client { get; }

        public CertificateResult(ISamlServiceProvider client, X509Certificate2 certificate)
        {
            Client = client;
            this.Certificate = certificate;
        }
    }

    /// <summary>
    /// Adds no members; it only marks an add outcome apart from other certificate results by its
    /// type.
    /// </summary>
    public class AddCertificateResult : CertificateResult
    {
        public AddCertificateResult(ISamlServiceProvider client, X509Certificate2 certificate) : base(client, certificate)
        {
        }
    }
}
