using System.Text;
using Microsoft.AspNetCore.Mvc.Formatters;
using System.Security.Cryptography.X509Certificates;

namespace GalviZa.Manager.Formatters
{
    /// <summary>
    /// Accepts a certificate sent as base64 text and returns it as an X509Certificate2.
    /// </summary>
    public class X509CertificateBase64InputFormatter : TextInputFormatter
    {
        private static readonly Encoding[] supportedEncodings = [Encoding.UTF8, Encoding.ASCII, Encoding.Unicode];

        public X509CertificateBase64InputFormatter()
        {
            SupportedMediaTypes.Add("application/x-x509-ca-cert-base64");
            foreach (var supportedEncoding in supportedEncodings)
            {
                SupportedEncodings.Add(supportedEncoding);
            }
        }

        public override async Task<InputFormatterResult> ReadRequestBodyAsync(InputFormatterContext context, Encoding encoding)
        {
            try
            {
                using var reader = new System.IO.StreamReader(context.HttpContext.Request.Body, encoding);
                var content = await reader.ReadToEndAsync();
                // Malformed base64 throws FormatException and bytes that are not a certificate
                // throw CryptographicException; both give a failure result, while other exceptions
                // still propagate.
                var certificateAsBytes = Convert.FromBase64String(content);
                var certificate = new X509Certificate2(certificateAsBytes);
                return InputFormatterResult.Success(certificate);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return InputFormatterResult.Failure();
            }
            catch (FormatException)
            {
                return InputFormatterResult.Failure();
            }
        }

        /// <summary>
        /// Defines types that can be handled by this formatter. 
        /// (To handle subclasses, we use a type assignability check)
        /// </summary>
        /// <param name="type">The type to perform the assignability check against.</param>
        /// <returns>Whether or not this formatter ia applicable.</returns>
        protected override bool CanReadType(Type type) => type.IsAssignableFrom(typeof(X509Certificate2));
    }
}
