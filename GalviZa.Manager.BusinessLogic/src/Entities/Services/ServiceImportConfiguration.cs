/*
 * Holds import settings for clients and protected resources. Each entry names a resource, flags
 * whether to use its existing secrets and certificates, and carries supplied plain-text secrets
 * and raw certificate bytes. Signing certificates start as an empty list, while the encryption
 * certificate starts null.
 */
namespace GalviZa.Manager.BusinessLogic.Entities.Services;

public class ServiceImportConfiguration
{
    public List<ServiceResourceConfiguration> Clients { get; set; }
    public List<ServiceResourceConfiguration> ProtectedResources { get; set; }
}

public class ServiceResourceConfiguration
{
    public string ResourceId { get; set; }
    public bool UseExistingSecrets { get; set; }
    public List<PlainTextSecret> Secrets { get; set; }
    public bool UseExistingCertificates { get; set; }
    public CertificatesAsBytes Certificates { get; set; }
}

public class CertificatesAsBytes
{
    public byte[] EncryptionCertificate { get; set; }
    public List<byte[]> SigningCertificates { get; set; } = new();
}
