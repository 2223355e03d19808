using System;
using System.Xml;
using Cydetra.Saml.Models;
using Cydetra.Saml.MessageSerialization.Interfaces;

namespace Cydetra.Saml.MessageSerialization;

/// <summary>
/// Used to serialize SAML messages to XML
/// </summary>
public class SamlMessageXmlSerializer : ISamlMessageXmlSerializer
{
    /// <summary>
    /// Serialize the specified message
    /// </summary>
    /// <param name="message">A <see cref="SamlMessage"/></param>
    public virtual XmlElement Serialize(SamlMessage message)
    {
        // Null is rejected here so that the serializer, not ToXml, reports the failure.
        if (message == null)
        {
            throw new ArgumentNullException(nameof(message));
        }

        // Serialization is delegated to the message itself. Subclasses can override this to
        // post-process the element.
        return message.ToXml();
    }
}
