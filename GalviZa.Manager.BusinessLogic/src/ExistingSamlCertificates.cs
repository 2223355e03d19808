/*
 * Holds a SAML provider's current encryption certificate bytes and its list of signing
 * certificates.
 */
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;
using System.Collections.Generic;

public class ExistingSamlCertificates
{
    public byte[] ExistingEncryptionCertificate { get; set; }
    public List<SigningCertificate> ExistingSigningCertificates { get; set; }
}
