/*
 * Abstracts a source of RSA public and private keys for callers.
 */
using System.Security.Cryptography;

namespace GalviZa.Manager.UI.Duende.Certificate;

internal interface ICertificateStore
{
    RSA GetPublicKey();
    RSA GetPrivateKey();
}
