/*
 * XmlWriter extension methods that write an element or attribute only when the value is present,
 * so optional metadata fields are left out rather than written empty. Strings count as absent when
 * null or empty; nullable booleans and URIs count as absent when null.
 */
using System;
using System.Xml;

namespace Cydetra.IdentityModel
{
    internal static class XmlHelpers
    {
        public static void WriteElementIfPresent(this XmlWriter writer, string elementName, string elementNamespace, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                writer.WriteElementString(elementName, elementNamespace, value);
            }
        }

        public static void WriteElementIfPresent(this XmlWriter writer, string prefix, string elementName, string elementNamespace, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                writer.WriteElementString(prefix, elementName, elementNamespace, value);
            }
        }

        public static void WriteAttributeIfPresent(this XmlWriter writer, string attributeName, string attributeNamespace, bool? value)
        {
            if (value != null)
            {
                // XmlConvert writes booleans in lowercase XML Schema form, "true" or "false",
                // unlike bool.ToString, which gives "True".
                writer.WriteAttributeString(attributeName, attributeNamespace, XmlConvert.ToString(value.Value));
            }
        }

        public static void WriteAttributeIfPresent(this XmlWriter writer, string attributeName, string attributeNamespace, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
               writer.WriteAttributeString(attributeName, attributeNamespace, value);
            }
        }

        public static void WriteAttributeIfPresent(this XmlWriter writer, string attributeName, string attributeNamespace, Uri value)
        {
            if (value != null)
            {
               // Absolute URIs are written in their escaped AbsoluteUri form; relative ones fall
               // back to ToString, because AbsoluteUri throws for them.
               writer.WriteAttributeString(attributeName, attributeNamespace, value.IsAbsoluteUri ? value.AbsoluteUri : value.ToString());
            }
        }
    }
}
