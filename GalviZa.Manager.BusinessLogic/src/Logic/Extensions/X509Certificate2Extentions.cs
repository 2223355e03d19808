using GalviZa.Manager.BusinessLogic.Constants;
using System.Security.Cryptography.X509Certificates;

namespace GalviZa.Manager.BusinessLogic.Logic.Extensions
{
    public static class X509Certificate2Extentions
    {
        /// <summary>
        /// Creates an X509 cert from a base64 string using the appropriate storage for the operating system.
        /// Use this method to ensure that you can access the private key on both windows and linux.
        /// </summary>
        public static X509Certificate2 ToX509Certificate2(this string base64String, string password)
        {
            // The storage flags come from AdminUiKeyStorageFlags so that the private key stays
            // usable on each platform. Base64 that does not parse throws FormatException, and a
            // wrong password makes the load fail.
            return X509CertificateLoader.LoadPkcs12(System.Convert.FromBase64String(base64String), password, AdminUiKeyStorageFlags.GetX509KeyStorage());
        }

    }
}
