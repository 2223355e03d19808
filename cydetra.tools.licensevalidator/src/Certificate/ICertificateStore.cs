/*
 * Source of RSA keys for license signatures, letting LicenseHandler use keys other than the
 * embedded certificate.
 */
using System.Security.Cryptography;

namespace cydetra.tools.licensevalidator.Certificate
{
    public interface ICertificateStore
    {
        RSA GetPublicKey();

        RSA GetPrivateKey();
    }
}
