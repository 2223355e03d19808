/*
 * Unwraps a SOAP ArtifactResponse to reach the Response or LogoutResponse inside it, and parses
 * that inner message as the response itself. The full input text is kept in ArtifactResponseXml
 * and the inner message's outer XML in ResponseXml. The inner element, together with that text, is
 * then handed to the inherited ParseXml.
 */
namespace Cydetra.Saml.Models;

using System.Linq;
using System.Xml.Linq;
using Exceptions;
using Microsoft.IdentityModel.Tokens.Saml2;

/// <summary>
/// Wraps a SAML Artifact Response and its unwrapped SAML response message.
/// </summary>
public class SamlArtifactResponseWrapper : SamlResponse
{
    internal SamlArtifactResponseWrapper()
    {
    }

    public SamlArtifactResponseWrapper(string xml)
    {
        if (string.IsNullOrWhiteSpace(xml))
        {
            throw new System.ArgumentNullException(nameof(xml));
        }

        // Unlike SamlArtifactResponse, ArtifactResponseXml here holds the whole input, envelope
        // included, and the root's namespace is not checked.
        ArtifactResponseXml = xml;
        var element = LoadXElement(xml);

        var originalXmlElement = LoadXmlElement(xml);

        var artifactResponse = element.Descendants().FirstOrDefault(x => x.Name.LocalName == "ArtifactResponse");
        if (artifactResponse == null)
        {
            throw new SamlXmlParsingException("ArtifactResponse not found in SOAP artifact response");
        }

        // Only Response and LogoutResponse are matched, so an ArtifactResponse carrying just an
        // AuthnRequest or LogoutRequest throws below.
        var samlMessage = artifactResponse.Descendants().FirstOrDefault(x => x.Name.LocalName == "Response" || x.Name.LocalName == "LogoutResponse");
        if (samlMessage == null)
        {
            throw new SamlXmlParsingException("ArtifactResponse does not contain a SAML message");
        }

        // Body, ArtifactResponse and the message must each be a direct child in its exact
        // namespace. A miss makes an indexer return null and the next access throw
        // NullReferenceException.
        var embeddedMessageXml = originalXmlElement["Body", "http://schemas.xmlsoap.org/soap/envelope/"]["ArtifactResponse", "urn:oasis:names:tc:SAML:2.0:protocol"][samlMessage.Name.LocalName, "urn:oasis:names:tc:SAML:2.0:protocol"].OuterXml;

        ResponseXml = embeddedMessageXml;

        // Delegate parsing to SamlResponse to reuse existing parsing behavior.
        ParseXml(samlMessage, embeddedMessageXml);
    }

    /// <summary>
    /// Gets the embedded SAML response protocol message XML.
    /// </summary>
    public string? ResponseXml { get; internal set; }

    public string? ArtifactResponseXml { get; internal set; }
}
