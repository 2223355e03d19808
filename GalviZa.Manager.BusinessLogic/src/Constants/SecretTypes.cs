/*
 * Secret type values. Unlike ParsedSecretTypes, these differ from their identifiers: the
 * thumbprint is stored as "X509Thumbprint", the name as "X509Name", and JsonWebKey as "JWK".
 */
namespace GalviZa.Manager.BusinessLogic.Constants;

public static class SecretTypes
{
    public const string SharedSecret = "SharedSecret";
    public const string X509CertificateThumbprint = "X509Thumbprint";
    public const string X509CertificateName = "X509Name";
    public const string X509CertificateBase64 = "X509CertificateBase64";
    public const string JsonWebKey = "JWK";
}
