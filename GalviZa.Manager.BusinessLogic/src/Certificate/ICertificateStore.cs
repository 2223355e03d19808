/*
 * Internal contract, visible only in this assembly, that supplies RSA public and private keys.
 */
using System.Security.Cryptography;

namespace GalviZa.Manager.BusinessLogic.Certificate;

internal interface ICertificateStore
{
    RSA GetPublicKey();
    RSA GetPrivateKey();
}
