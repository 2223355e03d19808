using Microsoft.AspNetCore.Mvc.Formatters;
using System.Security.Cryptography.X509Certificates;

namespace GalviZa.Manager.Formatters
{
    /// <summary>
    /// Accepts a raw binary certificate body, so it derives from InputFormatter and not
    /// TextInputFormatter.
    /// </summary>
    public class X509CertificateInputFormatter : InputFormatter
    {
        public X509CertificateInputFormatter()
        {
            SupportedMediaTypes.Add("application/x-x509-ca-cert");
        }

        public override async Task<InputFormatterResult> ReadRequestBodyAsync(InputFormatterContext context)
        {
            var buffer = new MemoryStream();
            // The whole body is buffered because the certificate constructor needs a byte array,
            // not a stream.
            await context.HttpContext.Request.Body.CopyToAsync(buffer);
            try
            {
                var certificate = new X509Certificate2(buffer.ToArray());
                return InputFormatterResult.Success(certificate);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                // Bytes that cannot be parsed as a certificate give a failure result instead of an
                // exception.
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
