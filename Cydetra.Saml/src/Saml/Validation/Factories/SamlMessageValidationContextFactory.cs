using System.IO.Compression;
using System.Text;
using Microsoft.AspNetCore.Http;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Validation.Parsers;

namespace Cydetra.Saml.Validation.Factories;

/// <summary>
/// Decodes a received response once (base64 for POST, base64 and deflate for redirect, as is for
/// an artifact response) and parses it into the context the validators share.
/// </summary>
public class SamlMessageValidationContextFactory : ISamlMessageValidationContextFactory
{
    private readonly IHttpContextAccessor httpContextAccessor;
    private readonly SamlResponseParser responseParser;
    private readonly SamlArtifactResponseWrapperParser artifactResponseParser;

    public SamlMessageValidationContextFactory(IHttpContextAccessor httpContextAccessor, SamlResponseParser responseParser, SamlArtifactResponseWrapperParser artifactResponseParser)
    {
        this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
        this.responseParser = responseParser ?? throw new ArgumentNullException(nameof(responseParser));
        this.artifactResponseParser = artifactResponseParser ?? throw new ArgumentNullException(nameof(artifactResponseParser));
    }

    public async Task<ISamlMessageValidationContext> CreateResponseValidationContext(UnvalidatedSamlMessage message)
    {
        ArgumentNullException.ThrowIfNull(message);

        // SAMLResponse wins when both parameters are present; ArtifactResponse is the fallback.
        var artifactResponse = message.Parameters.Get("ArtifactResponse");
        var raw = message.Parameters.Get("SAMLResponse") ?? artifactResponse;
        // Null and empty both fail here, while whitespace passes on to decoding.
        if (string.IsNullOrEmpty(raw))
        {
            throw new SamlXmlParsingException("Missing SAML response parameter");
        }

        var decoded = await Decode(raw, message.BindingType);
        // The artifact wrapper parser is picked whenever an ArtifactResponse parameter exists.
        var samlMessage = artifactResponse != null
            ? await artifactResponseParser.Parse(decoded)
            : await responseParser.Parse(decoded);

        // The raw and decoded forms are both kept so checks can read either without decoding
        // again.
        return new SamlMessageValidationContext
        {
            HttpContext = httpContextAccessor.HttpContext,
            SamlOptions = message.SamlOptions,
            IdentityProvider = message.IdentityProvider,
            EntityId = message.EntityId,
            BindingType = message.BindingType,
            RawUrl = message.RawUrl,
            RawSamlMessage = raw,
            DecodedRawSamlMessage = decoded,
            RelayState = message.Parameters.Get("RelayState"),
            SignatureAlgorithm = message.Parameters.Get("SigAlg"),
            Signature = message.Parameters.Get("Signature"),
            Subject = message.Subject,
            SamlMessage = samlMessage
        };
    }

    private static async Task<string> Decode(string raw, string bindingType)
    {
        // Only bad base64 and bad deflate data become parsing errors; other exceptions propagate
        // unchanged.
        try
        {
            switch (bindingType)
            {
                case SamlBindings.HttpRedirect:
                    // The redirect binding sends raw deflate data with no zlib header, which is
                    // the format DeflateStream reads.
                    using (var decompressed = new MemoryStream())
                    {
                        using (var deflate = new DeflateStream(new MemoryStream(Convert.FromBase64String(raw)), CompressionMode.Decompress))
                        {
                            await deflate.CopyToAsync(decompressed);
                        }

                        return Encoding.UTF8.GetString(decompressed.ToArray());
                    }
                case SamlBindings.HttpPost:
                    return Encoding.UTF8.GetString(Convert.FromBase64String(raw));
                default:
                    // Anything else, such as an artifact response, is passed through as already
                    // decoded text.
                    return raw;
            }
        }
        catch (Exception ex) when (ex is FormatException or InvalidDataException)
        {
            throw new SamlXmlParsingException($"Failed to decode SAML response: {ex.Message}", ex);
        }
    }
}
