/*
 * Supplies the signing key pair as two separate RSA objects, one public and one private.
 */
using System.Security.Cryptography;

namespace IdentityServer4.Saml.Certificate
{
    public interface ICertificateStore
    {
        RSA GetPublicKey();

        RSA GetPrivateKey();
    }
}
