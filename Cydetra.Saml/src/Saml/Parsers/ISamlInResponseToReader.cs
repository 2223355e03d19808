namespace Cydetra.Saml.Parsers;

/// <summary>
/// Reads the InResponseTo value of a message given as plain or Base64-encoded XML.
/// </summary>
public interface ISamlInResponseToReader
{
    Task<string> ReadFromXmlStringAsync(string xmlString);

    Task<string> ReadFromBase64XmlStringAsync(string base64XmlString);
}
