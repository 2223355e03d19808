/*
 * Turns SAML messages and artifacts into what the Redirect, POST and SOAP bindings send: a query
 * string, an auto-submitting HTML form or a SOAP envelope. Signing is delegated to the injected
 * ISamlSigningService. It happens only when a request's RequiresSigning is true, that is, when the
 * request carries both a signature algorithm and a certificate. The redirect path signs the
 * finished query string. The POST and SOAP paths instead embed an XML signature into the message
 * element through SignMessage before encoding it. Artifact requests are never signed.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace Cydetra.Saml.Services
{
    using System.Xml.Linq;
    using Cydetra.Saml.Extensions;

    /// <summary>
    /// A service for creating binding payloads for SAML messages.
    /// </summary>
    public class SamlBindingService : ISamlBindingService
    {
        private readonly ISamlSigningService signingService;
        private readonly ILogger<ISamlBindingService> logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="SamlBindingService"/> class.
        /// </summary>
        public SamlBindingService(
            ISamlSigningService signingService,
            ILogger<ISamlBindingService> logger)
        {
            this.signingService = signingService ?? throw new ArgumentNullException(nameof(signingService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <inheritdoc />
        public async Task<string> CreateRedirectBindingQueryString(RedirectBindingRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            logger.LogDebug("Creating SAML redirect binding query string.");

            string queryString;

            using (var compressedStream = new MemoryStream())
            {
                // The message is raw-deflated (no zlib header), Base64-encoded and then
                // URL-encoded, which is the encoding the Redirect binding uses.
                using (var deflateStream = new DeflateStream(compressedStream, CompressionMode.Compress))
                {
                    using (var compressedWriter = new StreamWriter(deflateStream))
                    {
                        // Disposing the writer flushes and closes the deflate stream, so every
                        // compressed byte is in compressedStream before ToArray reads it. Reading
                        // earlier would give a truncated payload.
                        await compressedWriter.WriteAsync(request.Message.OuterXml);
                    }

                    // UrlEncode escapes the Base64 characters '+', '/' and '=' so they survive as
                    // a query value.
                    var encodedMessage = WebUtility.UrlEncode(Convert.ToBase64String(compressedStream.ToArray()));
                    queryString = $"{request.MessageParameter}={encodedMessage}";
                }
            }

            // A null, empty or whitespace-only relay state is left out of the query string
            // entirely.
            if (!string.IsNullOrWhiteSpace(request.RelayState))
            {
                var encodedRelayState = Uri.EscapeDataString(request.RelayState);
                queryString += $"&RelayState={encodedRelayState}";
            }

            // Order matters here. SigAlg is appended before signing, so the signed text is the
            // message, the optional RelayState and SigAlg, in that order. Signature is added last
            // and is outside the signed text.
            if (request.RequiresSigning)
            {
                var escapedSignatureAlgorithm = Uri.EscapeDataString(request.SignatureAlgorithm);
                queryString += $"&SigAlg={escapedSignatureAlgorithm}";
                var signature = await signingService.CreateRedirectBindingSignature(
                    queryString,
                    request.SigningCertificate,
                    request.SigningOptions);
                // The signature is appended exactly as the signing service returns it.
                queryString += $"&Signature={signature}";
            }

            return queryString;
        }

        /// <inheritdoc />
        public Task<string> CreateRedirectBindingQueryString(SamlArtifactRedirectBindingRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            logger.LogDebug("Creating SAML redirect binding query string for an artifact request.");

            // The artifact is escaped because its Base64 characters '+', '/' and '=' are not
            // literal-safe in a query value.
            var escapedArtifact = Uri.EscapeDataString(request.Artifact);
            var queryString = $"{"SAMLart"}={escapedArtifact}";

            if (!string.IsNullOrWhiteSpace(request.RelayState))
            {
                var encodedRelayState = Uri.EscapeDataString(request.RelayState);
                queryString += $"&RelayState={encodedRelayState}";
            }

            return Task.FromResult(queryString);
        }

        /// <inheritdoc />
        public async Task<string> CreatePostBindingHtml(PostBindingRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            logger.LogDebug("Creating SAML post binding HTML.");

            // xml and request.Message are the same element object, so a signature added to
            // request.Message below is part of what gets encoded.
            var xml = request.Message;

            if (request.RequiresSigning)
            {
                var signatureXml = await signingService.CreateXmlSignature(
                    request.Message,
                    request.SigningCertificate,
                    request.SigningOptions);

                request.Message.SignMessage(signatureXml);
            }

            // Destination is HTML-encoded because it is placed inside a single-quoted action
            // attribute. The {input} placeholder is filled last, after the hidden fields are
            // built.
            var html = @"<html><head><meta http-equiv='X-UA-Compatible' content='IE=edge' /><base target='_self'/><title>Working...</title></head><body><form action='{uri}' method='post'>{input}<noscript><p><strong>Note:</strong> Since your browser does not support JavaScript,you must press the Continue button once to proceed.</p><input type='submit' value='Continue'/></noscript></form><script>window.addEventListener('load', function(){document.forms[0].submit();});</script></body></html>".Replace("{uri}", WebUtility.HtmlEncode(request.Destination));

            var encoding = new UTF8Encoding(false);
            // The message is Base64-encoded but not deflated, unlike the redirect path. The
            // encoder is created without a byte order mark.
            var base64Xml = Convert.ToBase64String(encoding.GetBytes(xml.OuterXml));

            var sb = new StringBuilder();
            // The Base64 value needs no HTML encoding, since its alphabet has no characters that
            // are special inside an attribute. The parameter name and the relay state are encoded.
            sb.AppendFormat(@"<input type='hidden' name='{0}' value='{1}'/>", WebUtility.HtmlEncode(request.MessageParameter), base64Xml);
            if (!string.IsNullOrWhiteSpace(request.RelayState))
            {
                sb.AppendLine();
                sb.AppendFormat(@"<input type='hidden' name='RelayState' value='{0}'/>", WebUtility.HtmlEncode(request.RelayState));
            }
            return html.Replace("{input}", sb.ToString());
        }

        /// <inheritdoc />
        public Task<string> CreatePostBindingHtml(SamlArtifactPostBindingRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            logger.LogDebug("Creating SAML post binding HTML for an artifact request.");

            // This is the same auto-submitting page as the message form, but it carries the
            // artifact in a SAMLart field instead of a Base64 message.
            var html = @"<html><head><meta http-equiv='X-UA-Compatible' content='IE=edge' /><base target='_self'/><title>Working...</title></head><body><form action='{uri}' method='post'>{input}<noscript><p><strong>Note:</strong> Since your browser does not support JavaScript,you must press the Continue button once to proceed.</p><input type='submit' value='Continue'/></noscript></form><script>window.addEventListener('load', function(){document.forms[0].submit();});</script></body></html>".Replace("{uri}", WebUtility.HtmlEncode(request.Destination));

            var sb = new StringBuilder();
            sb.AppendFormat("    <input type='hidden' name='{0}' value='{1}'/>", "SAMLart", WebUtility.HtmlEncode(request.Artifact));

            if (!string.IsNullOrWhiteSpace(request.RelayState))
            {
                sb.AppendLine();
                sb.AppendFormat("    <input type='hidden' name='{0}' value='{1}'/>", "RelayState", WebUtility.HtmlEncode(request.RelayState));
            }
            return Task.FromResult(html.Replace("{input}", sb.ToString()));
        }

        /// <inheritdoc />
        public async Task<string> CreateSoapBindingPayload(SoapBindingRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The signature is added to the message before wrapping, so the envelope carries the
            // signed element.
            if (request.RequiresSigning)
            {
                var signatureXml = await signingService.CreateXmlSignature(
                    request.Message,
                    request.SigningCertificate,
                    request.SigningOptions);
                request.Message.SignMessage(signatureXml);
            }

            // The explicit xmlns declaration makes elements in that namespace serialize with the
            // SOAP-ENV prefix.
            var envelope = new XElement(SamlConstants.NameSpaces.SoapEnvelope + "Envelope");
            envelope.Add(new XAttribute(XNamespace.Xmlns + "SOAP-ENV", "http://schemas.xmlsoap.org/soap/envelope/"));

            var body = new XElement(SamlConstants.NameSpaces.SoapEnvelope + "Body");
            body.Add(request.Message.ToXElement());
            envelope.Add(body);

            // DisableFormatting writes the envelope with no added indentation or line breaks,
            // which leaves the whitespace of the signed message as it was.
            return envelope.ToString(SaveOptions.DisableFormatting);
        }
    }
}
