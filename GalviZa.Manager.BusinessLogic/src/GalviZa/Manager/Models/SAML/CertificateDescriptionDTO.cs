/*
 * Summary of a certificate: subject, thumbprint and the validity window from ValidFrom to
 * Expiration.
 */
using System.Security.Cryptography.X509Certificates;

namespace GalviZa.Manager.Models.SAML;

public class CertificateDescriptionDTO
{
    public string Subject { get; set; }
    public string Thumbprint { get; set; }
    public DateTime Expiration { get; set; }
    public DateTime ValidFrom { get; set; }
}
