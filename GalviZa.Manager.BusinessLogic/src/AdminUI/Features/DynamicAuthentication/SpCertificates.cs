/*
 * Picks which Sp certificate an operation targets: signing or encryption.
 */
namespace AdminUI.Features.DynamicAuthentication;
public enum SpCertificates
{
    SigningCert,
    EncryptionCert
}
