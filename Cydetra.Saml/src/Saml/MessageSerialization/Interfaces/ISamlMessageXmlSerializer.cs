using System.Xml;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.MessageSerialization.Interfaces;

/// <summary>
/// Turns a SAML message model into its XML element.
/// </summary>
public interface ISamlMessageXmlSerializer
{
    XmlElement Serialize(SamlMessage message);
}
