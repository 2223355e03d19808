/*
 * Wraps an inner validator and, once it succeeds, copies the SAML message and its RelayState,
 * SigAlg and Signature parameters from the raw request values onto the message, then decodes the
 * message according to its binding. HTTP-Redirect values are Base64 and then raw DEFLATE,
 * HTTP-POST values are Base64 only, and HTTP-Artifact values are kept as they are. The decoded
 * text goes into DecodedRawSamlMessage and must not be blank for the result to succeed.
 */
using Cydetra.Saml.Exceptions;
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;

namespace Cydetra.Saml.Validation.Validators
{
    internal class CoreParameterValidator : ValidatorDecorator
    {

        public CoreParameterValidator(IValidator validator) : base(validator)
        {
        }

        public async override Task<SamlValidationResult> Validate()
        {
            SamlValidationResult result = await base.Validate();

            if (result.IsError)
            {
                return result;
            }

            ValidatedSamlMessage message = result.ValidatedMessage;

            // SAMLRequest is preferred over SAMLResponse, which is preferred over
            // ArtifactResponse. The ?? operator skips only null, so an empty earlier value still
            // wins and is then rejected by the empty check below.
            string? encodedRawSamlMessage = message.Raw.Get("SAMLRequest")
                                            ?? message.Raw.Get("SAMLResponse")
                                            ?? message.Raw.Get("ArtifactResponse");

            string? relayState = message.Raw.Get("RelayState");
            string? signatureAlgorithm = message.Raw.Get("SigAlg");
            string? signature = message.Raw.Get("Signature");

            if (string.IsNullOrEmpty(encodedRawSamlMessage))
            {
                return Invalid(message,
                               "Invalid SAML Request",
                               "Missing SAML request or response parameter");
            }

            message.RawSamlMessage = encodedRawSamlMessage;
            message.RelayState = relayState;
            message.SignatureAlgorithm = signatureAlgorithm;
            message.Signature = signature;

            if (message.BindingType == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect")
            {
                // compressed and base64 when coming via redirect
                try
                {
                    using MemoryStream decompressedStream = new MemoryStream();
                    // Invalid Base64 or DEFLATE data throws, and the catch turns that into an
                    // invalid result holding the exception message.
                    byte[] compressed = System.Convert.FromBase64String(encodedRawSamlMessage);

                    using MemoryStream compressedStream = new MemoryStream(compressed);
                    // DeflateStream reads raw DEFLATE data with no zlib header, which matches the
                    // redirect encoding.
                    using (DeflateStream deflateStream = new DeflateStream(compressedStream,
                                                                           CompressionMode.Decompress))
                    {
                        await deflateStream.CopyToAsync(decompressedStream);
                    }

                    byte[] decompressed = decompressedStream.ToArray();

                    message.DecodedRawSamlMessage = Encoding.UTF8.GetString(decompressed);
                }
                catch (Exception ex)
                {
                    return Invalid(message,
                                   "Invalid SAML Request",
                                   $"Failed to decompress SAML request or response. Exception message: {ex.Message}");
                }
            }

            // This is a separate if rather than an else branch, but a Redirect binding matches
            // neither the POST test nor the Artifact test, so a decompressed value is not
            // overwritten.
            if (message.BindingType == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST")
            {
                // base64 when coming via post
                try
                {
                    byte[] decoded = System.Convert.FromBase64String(encodedRawSamlMessage);
                    message.DecodedRawSamlMessage = Encoding.UTF8.GetString(decoded);
                }
                catch (Exception ex)
                {
                    return Invalid(message,
                                   "Invalid SAML Request",
                                   $"Failed to decode SAML request or response. Exception message: {ex.Message}");
                }
            }
            else if (message.BindingType == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact")
            {
                // Artifact values are not Base64-decoded; the parameter text itself is used as the
                // decoded message.
                message.DecodedRawSamlMessage = encodedRawSamlMessage;
            }

            // For any binding other than these three, nothing here sets DecodedRawSamlMessage, so
            // this check decides on whatever value it already holds. Blank or whitespace-only text
            // fails.
            if (string.IsNullOrWhiteSpace(message.DecodedRawSamlMessage))
            {
                return Invalid(message,
                               "Invalid SAML Request",
                               "Failed to decompress or decode SAML request or response");
            }

            return new SamlValidationResult(message);
        }

    }
}
