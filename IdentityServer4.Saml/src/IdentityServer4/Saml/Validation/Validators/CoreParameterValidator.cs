/*
 * Pulls the raw SAML parameters out of the incoming request and decodes the SAML message into XML
 * text according to the binding. After the earlier result from base.Validate() succeeds, it copies
 * the message, RelayState, SigAlg and Signature values onto the message. It then base64-decodes
 * the message into DecodedRawSamlMessage, also inflating it for the redirect binding. The Saml2
 * request and response validators parse DecodedRawSamlMessage, so this step has to run before
 * them.
 */
using IdentityServer4.Saml.Validation.Interfaces;
using IdentityServer4.Saml.Validation.Models;
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Validation.Validators
{
    internal class CoreParameterValidator : ValidatorDecorator
    {
        public CoreParameterValidator(IValidator validator)
            : base(validator)
        {
        }

        public override async Task<SamlValidationResult> Validate()
        {
            var result = await base.Validate();
            if (result.IsError)
            {
                return result;
            }

            var message = result.ValidatedMessage;
            // SAMLRequest wins when both parameters are present; SAMLResponse is only read when
            // SAMLRequest is absent.
            var rawSamlmessage = message.Raw.Get("SAMLRequest") ?? message.Raw.Get("SAMLResponse");
            var relayState = message.Raw.Get("RelayState");
            var signatureAlgorithm = message.Raw.Get("SigAlg");
            var signature = message.Raw.Get("Signature");

            if (string.IsNullOrEmpty(rawSamlmessage))
            {
                return Invalid(message, "Invalid SAML Request", "Missing SAML request or response parameter");
            }

            // Stored before decoding, so the raw values are on the message even when decoding
            // fails.
            message.RawSamlMessage = rawSamlmessage;
            message.RelayState = relayState;
            message.SignatureAlgorithm = signatureAlgorithm;
            message.Signature = signature;

            if (message.BindingType == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect")
            {
                try
                {
                    using (var decompressedStream = new MemoryStream())
                    {
                        using (var compressedStream = new MemoryStream(Convert.FromBase64String(rawSamlmessage)))
                        {
                            // Redirect payloads are raw DEFLATE data, so the base64 text is
                            // decoded, inflated with DeflateStream, and the bytes read as UTF-8.
                            // Bad base64 or bad compressed data lands in the catch below.
                            using (var deflateStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
                            {
                                await deflateStream.CopyToAsync(decompressedStream);
                                var decompressedBytes = decompressedStream.ToArray();
                                message.DecodedRawSamlMessage = Encoding.UTF8.GetString(decompressedBytes);
                            }
                        }
                    }
                }
                catch(Exception exception)
                {
                    return Invalid(message, "Invalid SAML Request", "Failed to decompress SAML request or response. Exception message: " + exception.Message);
                }
            }

            // POST payloads are only base64-encoded, with no compression.
            if (message.BindingType == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST")
            {
                try
                {
                    var decodedRawBytes = Convert.FromBase64String(rawSamlmessage);
                    message.DecodedRawSamlMessage = Encoding.UTF8.GetString(decodedRawBytes);
                }
                catch (Exception exception)
                {
                    return Invalid(message, "Invalid SAML Request", "Failed to decode SAML request or response. Exception message: " + exception.Message);
                }
            }

            // For any other binding type nothing is decoded here, so this rejects the message
            // unless DecodedRawSamlMessage was already set. It also rejects payloads that decode
            // to empty or whitespace text.
            if (string.IsNullOrWhiteSpace(message.DecodedRawSamlMessage))
            {
                return Invalid(message, "Invalid SAML Request", "Failed to decompress SAML request or response");
            }

            return new SamlValidationResult(message);
        }
    }
}
