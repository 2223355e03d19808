/*
 * Signing credentials built from an X509 certificate; the certificate itself is kept on a property
 * that hides the base one. The one-argument constructor defaults to RSA-SHA256 signatures with
 * SHA-256 digests, while the other takes both algorithms from the caller.
 */
using System.Security.Cryptography.X509Certificates;
using Microsoft.IdentityModel.Tokens;

namespace Cydetra.IdentityModel.Tokens
{
    public class X509SigningCredentials : SigningCredentials
    {
        public new X509Certificate2 Certificate { get; }
        
        public X509SigningCredentials(X509Certificate2 certificate)
        : base(new X509SecurityKey(certificate), SecurityAlgorithms.RsaSha256, SecurityAlgorithms.Sha256Digest) {
            Certificate = certificate;
        }

        public X509SigningCredentials(X509Certificate2 certificate, string algorithm, string digest)
        : base(new X509SecurityKey(certificate), algorithm, digest) {
            Certificate = certificate;
        }
    }
}
