/*
 * Holds media type strings for request and response content; the two SAML service provider types
 * are built at compile time from the vendor-prefixed base, which stays protected so only derived
 * classes can reuse it.
 */
namespace GalviZa.Manager.Models
{
    public class ApplicationContentTypes
    {
        public const string ApplicationJson = "application/json";
        public const string X509Certificate = "application/x-x509-ca-cert";
        public const string X509CertificateBase64 = "application/x-x509-ca-cert-base64";
        protected const string ApplicationBaseContentType = "application/vnd.adminui.";
        public const string Form = "application/x-www-form-urlencoded";
        public const string SamlServiceProviderV2 = ApplicationBaseContentType + "saml-client-v2+json";
        public const string SamlServiceProviderUpdateV2 = ApplicationBaseContentType + "sam-client-update-v2+json";
    }
}
