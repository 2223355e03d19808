/*
 * Extracts the InResponseTo value from a SAML 2.0 protocol Response, taking either raw XML text or
 * base64-encoded XML. Both public entry points build an XmlReader with the same restrictive
 * settings and hand it to one shared forward-only scan, which stops at the first matching element.
 */
using System.Xml;

namespace Cydetra.Saml.Parsers;

/// <inheritdoc />
public class SamlInResponseToReader : ISamlInResponseToReader
{
    /// <inheritdoc />
    public async Task<string?> ReadFromXmlStringAsync(string xmlString)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(xmlString);

        // Text whose first non-whitespace character is not '<' (for example base64 passed to the
        // wrong method) is rejected here with an ArgumentException rather than failing inside the
        // parser.
        if (!xmlString.TrimStart().StartsWith("<", StringComparison.Ordinal))
        {
            throw new ArgumentException("The provided string is not a valid XML string.", nameof(xmlString));
        }

        using var stringReader = new StringReader(xmlString);
        // The settings enable Async, which ReadAsync in the shared scan requires; without it the
        // reader throws InvalidOperationException.
        using var xmlReader = XmlReader.Create(stringReader, CreateSecureSettings());

        return await ReadFromXmlReader(xmlReader);
    }

    /// <summary>
    /// Walks the document in order and returns at the first match, so a Response nested inside
    /// another element is still found; null means no such element was seen.
    /// </summary>
    private static async Task<string?> ReadFromXmlReader(XmlReader xmlReader)
    {
        while (await xmlReader.ReadAsync())
        {
            // Matching on local name plus namespace makes the prefix irrelevant, so samlp:Response
            // and an unprefixed Response in the default namespace both match.
            if (xmlReader.NodeType == XmlNodeType.Element &&
                xmlReader.LocalName == "Response" &&
                xmlReader.NamespaceURI == "urn:oasis:names:tc:SAML:2.0:protocol")
            {
                // Yields null when the element lacks the attribute.
                return xmlReader.GetAttribute("InResponseTo");
            }
        }

        return null;
    }

    /// <inheritdoc />
    public async Task<string?> ReadFromBase64XmlStringAsync(string base64XmlString)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(base64XmlString);

        // Malformed base64 throws FormatException; unlike the string path, there is no leading '<'
        // check, and the reader detects the text encoding from the bytes.
        var samlArtifactResponseBytes = Convert.FromBase64String(base64XmlString);
        using var ms = new MemoryStream(samlArtifactResponseBytes, false);
        using var xmlReader = XmlReader.Create(ms, CreateSecureSettings());

        return await ReadFromXmlReader(xmlReader);
    }

    private static XmlReaderSettings CreateSecureSettings()
    {
        return new XmlReaderSettings
        {
            DtdProcessing = DtdProcessing.Prohibit,
            XmlResolver = null, // Prevents XXE
            Async = true,
            IgnoreComments = true,
            IgnoreProcessingInstructions = true,
        };
    }
}
