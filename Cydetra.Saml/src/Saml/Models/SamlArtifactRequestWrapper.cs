/*
 * Reads a SOAP artifact response and extracts the AuthnRequest or LogoutRequest it carries. It
 * keeps both the whole response XML and the inner request's XML, then hands the request element to
 * the base SamlRequest parsing.
 */
using Cydetra.Saml.Exceptions;
using System;
using System.Linq;

namespace Cydetra.Saml.Models;

public class SamlArtifactRequestWrapper : SamlRequest
{
    public SamlArtifactRequestWrapper(string xml)
    {
        if (string.IsNullOrWhiteSpace(xml))
        {
            throw new ArgumentNullException("xml");
        }

        ArtifactResponseXml = xml;

        var doc = LoadXElement(xml);
        // The XML is loaded twice. The LINQ tree finds elements by local name in any namespace,
        // while the DOM copy is indexed by exact namespaces to get the request's OuterXml.
        var soapDoc = LoadXmlElement(xml);
        var response = doc.Descendants().FirstOrDefault(x => x.Name.LocalName == "ArtifactResponse");
        if (response == null)
        {
            throw new SamlXmlParsingException("ArtifactResponse not found in SOAP artifact response");
        }

        // The first descendant named AuthnRequest or LogoutRequest wins, so its local name picks
        // the path used below.
        var request = response.Descendants().FirstOrDefault(x => x.Name.LocalName == "AuthnRequest" || x.Name.LocalName == "LogoutRequest");
        if (request == null)
        {
            throw new SamlXmlParsingException("ArtifactResponse does not contain a SAML message");
        }
        // Only direct children in the SOAP envelope and SAML protocol namespaces match this
        // indexer path.
        SamlRequestXml = soapDoc["Body", "http://schemas.xmlsoap.org/soap/envelope/"]["ArtifactResponse", "urn:oasis:names:tc:SAML:2.0:protocol"][request.Name.LocalName, "urn:oasis:names:tc:SAML:2.0:protocol"].OuterXml;

        ParseXml(request);
    }

    public string SamlRequestXml { get; }
    public string ArtifactResponseXml { get; }
}
