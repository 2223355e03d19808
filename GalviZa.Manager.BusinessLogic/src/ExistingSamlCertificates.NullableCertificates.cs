/*
 * Carries previously stored SAML certificates: encryption as raw bytes, signing as a list, either
 * of which may be null.
 */
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;

public class ExistingSamlCertificates
{
    public byte[]? ExistingEncryptionCertificate { get; set; }
    public List<SigningCertificate>? ExistingSigningCertificates { get; set; }
}
