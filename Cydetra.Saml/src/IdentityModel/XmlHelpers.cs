/*
 * Extension methods on XmlWriter that write an element or attribute only when a value is present,
 * so optional SAML fields are left out instead of written empty.
 */
using System.Xml;
using System.Xml.Serialization;


namespace Cydetra.IdentityModel;

internal static class XmlHelpers
{
	public static void WriteElementIfPresent(
		this XmlWriter writer,
		string elementName,
		string elementNamespace,
		string value)
	{
		// Null and the empty string both skip the element.
		if (!string.IsNullOrEmpty(value))
		{
			writer.WriteElementString(elementName, elementNamespace, value);
		}
	}

	public static void WriteElementIfPresent(
		this XmlWriter writer,
		string prefix,
		string elementName,
		string elementNamespace,
		string value)
	{
		if (!string.IsNullOrEmpty(value))
		{
			// Same as above, with an explicit namespace prefix for the element.
			writer.WriteElementString(prefix, elementName, elementNamespace, value);
		}
	}

	public static void WriteAttributeIfPresent(
		this XmlWriter writer,
		string attributeName,
		string attributeNamespace,
		bool? value)
	{
		if (value.HasValue)
		{
			// XmlConvert writes lowercase "true" or "false" as XML Schema expects, unlike
			// bool.ToString, which gives "True".
			writer.WriteAttributeString(attributeName, attributeNamespace, XmlConvert.ToString(value.Value));
		}
	}

	public static void WriteAttributeIfPresent(
		this XmlWriter writer,
		string attributeName,
		string attributeNamespace,
		string value)
	{
		if (!string.IsNullOrEmpty(value))
		{
			writer.WriteAttributeString(attributeName, attributeNamespace, value);
		}
	}

	public static void WriteAttributeIfPresent(
		this XmlWriter writer,
		string attributeName,
		string attributeNamespace,
		Uri value)
	{
		if (value != null)
		{
			// AbsoluteUri throws on a relative Uri, so relative values fall back to ToString.
			writer.WriteAttributeString(attributeName, attributeNamespace, value.IsAbsoluteUri ? value.AbsoluteUri : value.ToString());
		}
	}
}
