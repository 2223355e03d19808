/*
 * Loads an X509 certificate from bytes that the admin UI configuration holds under a given name.
 * It uses an empty password and key storage flags from AdminUiKeyStorageFlags.
 */
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Constants;
using System;
using System.Security.Cryptography.X509Certificates;

namespace GalviZa.Manager.UI.ConfigurationExtensions
{
    public class ConfigurationCertificateLoader : ICertificateLoader
    {
        private readonly IAdminUIConfiguration configuration;

        public ConfigurationCertificateLoader(IAdminUIConfiguration configuration)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public X509Certificate2 Load(string certificateName)
        {
            var bytes = configuration.GetCertificateBytes(certificateName);
            // An empty byte array means nothing is configured under that name, so the method
            // throws instead of parsing no data.
            if (bytes.Length == 0)
            {
                throw new Exception("Certificate String Not Found");
            }
            return new X509Certificate2(bytes, string.Empty, AdminUiKeyStorageFlags.GetX509KeyStorage());
        }
    }
}
