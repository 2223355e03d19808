/*
 * Converts a SAML XML message into one of two wire forms: a query string for the HTTP-Redirect
 * binding, or a self-submitting HTML form for the HTTP-POST binding. For redirect, the message XML
 * is deflated, Base64 encoded and URL encoded. RelayState is then appended, and when signing is
 * required, SigAlg is added and the signing service signs the query string built so far. For post,
 * the Signature element from the signing service is placed inside the message itself before the
 * whole message is Base64 encoded into a hidden form field. The stored signing options are passed
 * only to the post-binding signature call.
 */
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Services.Interfaces;
using IdentityServer4.Saml.Services.Models;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace IdentityServer4.Saml.Services
{
    /// <summary>
    /// An implementation of ISamlBindingService
    /// </summary>
    /// <seealso cref="IdentityServer4.Saml.Services.Interfaces.ISamlBindingService" />
    public class SamlBindingService : ISamlBindingService
    {
        private readonly ISamlSigningService signingService;
        private readonly SigningOptions signingOptions;
        private readonly ILogger<ISamlBindingService> logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="ISamlBindingService"/> class.
        /// </summary>
        /// <param name="signingService">The signing service.</param>
        /// <param name="signingOptions">The signing options.</param>
        /// <param name="logger">The logger.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public SamlBindingService(ISamlSigningService signingService, ILogger<ISamlBindingService> logger, SigningOptions signingOptions = null)
        {
            this.signingService = signingService ?? throw new ArgumentNullException(nameof(signingService));
            // A missing options argument becomes a default SigningOptions, so later code never has
            // to check for null.
            this.signingOptions = signingOptions ?? new SigningOptions();
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Creates the Http Redirect Binding query string.
        /// </summary>
        /// <param name="request">The redirect binding request.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">request.</exception>
        public async Task<string> CreateRedirectBindingQueryString(RedirectBindingRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            logger.LogDebug("Creating SAML 2.0 redirect binding query string.");
            string queryString;

            using (var compressedStream = new MemoryStream())
            {
                // DeflateStream writes raw DEFLATE data with no zlib header or checksum, which is
                // the compression form this binding uses.
                using (var deflateStream = new DeflateStream(compressedStream, CompressionMode.Compress))
                {
                    // Disposing the writer at the end of this block flushes it and closes the
                    // deflate stream underneath. That writes the final compressed block, so
                    // compressedStream holds complete data only after this point.
                    // MemoryStream.ToArray still works on the closed stream.
                    using (var compressedWriter = new StreamWriter(deflateStream))
                    {
                        // The writer's default encoding is UTF-8 with no byte order mark, so the
                        // compressed bytes are exactly the UTF-8 form of the message XML.
                        await compressedWriter.WriteAsync(request.Message.OuterXml);
                    }

                    // Base64 output can contain '+', '/' and '=', which a query string would
                    // misread, so it is URL encoded. For example, "ab+/=" becomes "ab%2B%2F%3D".
                    var urlEncodedString = WebUtility.UrlEncode(Convert.ToBase64String(compressedStream.ToArray()));
                    queryString = $"{request.MessageParameter}={urlEncodedString}";
                }
            }

            // RelayState is added only when it is non-blank. It follows the message parameter,
            // which fixes the order of the parameters that the signature covers.
            if (!string.IsNullOrWhiteSpace(request.RelayState))
            {
                var relayState = Uri.EscapeDataString(request.RelayState);
                queryString += $"&RelayState={relayState}";
            }

            // SigAlg must be appended before signing, because the signature is computed over the
            // query string as it stands at that moment. Signature itself is added last and is not
            // covered. The value comes back from the signing service already URI-escaped, so it is
            // appended unchanged.
            if (request.RequiresSigning)
            {
                var sigAlg = Uri.EscapeDataString(request.SignatureAlgorithm);
                queryString += $"&SigAlg={sigAlg}";
                var signature = await signingService.CreateRedirectBindingSignature(queryString, request.SigningCertificate);
                queryString += $"&Signature={signature}";
            }

            return queryString;
        }

        /// <summary>
        /// Creates the Http Post Binding HTML payload.
        /// </summary>
        /// <param name="request">The post binding request.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">request.</exception>
        public async Task<string> CreatePostBindingHtml(PostBindingRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            logger.LogDebug("Creating SAML 2.0 post binding HTML.");

            if (request.RequiresSigning)
            {
                // The signature has to be computed and inserted before the message is serialized
                // below. Otherwise the posted XML would carry no signature.
                var signature = await signingService.CreatePostBindingSignature(request.Message, request.SigningCertificate, signingOptions);

                // Looks only for a direct child Issuer in the SAML assertion namespace. The
                // Signature element goes immediately after it, or becomes the first child when no
                // Issuer exists.
                var issuer = (XmlElement)request.Message.SelectSingleNode("*[local-name(.) = 'Issuer' and namespace-uri(.) = 'urn:oasis:names:tc:SAML:2.0:assertion']");
                if (issuer != null)
                {
                    request.Message.InsertAfter(signature, issuer);
                }
                else
                {
                    request.Message.PrependChild(signature);
                }
            }

            var template = @"<?xml version='1.0' encoding='UTF-8'?>
<!DOCTYPE html PUBLIC '-//W3C//DTD XHTML 1.1//EN' 'http://www.w3.org/TR/xhtml11/DTD/xhtml11.dtd'>
<html xmlns='http://www.w3.org/1999/xhtml' xml:lang='en'>
<body>
<noscript>
    <p><strong>Note:</strong> Since your browser does not support JavaScript, 
    you must press the Continue button once to proceed.</p>
</noscript>
<form action='{uri}' method='post'>
    {input}
</form>
<noscript>
    <input type='submit' value='Continue'/>
</noscript>
<script>(function(){document.forms[0].submit();})();</script>
</body>
</html>";

            // The destination is HTML-encoded so that quotes or angle brackets in it cannot break
            // out of the single-quoted action attribute.
            var html = template.Replace("{uri}", WebUtility.HtmlEncode(request.Destination));

            // The post binding sends plain Base64 of the UTF-8 XML, with no compression. Base64
            // output contains no characters that need escaping inside the single-quoted value
            // attribute.
            var encodedMessage = Convert.ToBase64String(Encoding.UTF8.GetBytes(request.Message.OuterXml));
            var inputBuilder = new StringBuilder();
            inputBuilder.AppendFormat("    <input type='hidden' name='{0}' value='{1}'/>", WebUtility.HtmlEncode(request.MessageParameter), encodedMessage);

            if (!string.IsNullOrWhiteSpace(request.RelayState))
            {
                // A line break keeps the RelayState input on its own line in the generated form.
                // The field is present only when RelayState is non-blank.
                inputBuilder.AppendLine();
                inputBuilder.AppendFormat("    <input type='hidden' name='RelayState' value='{0}'/>", WebUtility.HtmlEncode(request.RelayState));
            }

            return html.Replace("{input}", inputBuilder.ToString());
        }
    }
}
