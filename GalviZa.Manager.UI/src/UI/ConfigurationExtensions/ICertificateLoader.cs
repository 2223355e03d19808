using System.Security.Cryptography.X509Certificates;

namespace GalviZa.Manager.UI.ConfigurationExtensions
{
    /// <summary>
    /// Loads a certificate by the name it is configured under (data protection's key vault
    /// protection).
    /// </summary>
    public interface ICertificateLoader
    {
        X509Certificate2 Load(string certificateName);
    }
}
