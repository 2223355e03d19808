/*
 * Exception type for SAML XML parsing failures. Like the encrypted-assertion exception, it only
 * forwards constructor arguments to SamlException.
 */
using System;
using System.Runtime.Serialization;

namespace IdentityServer4.Saml.Exceptions
{
    /// <summary>
    /// The attribute lets the exception be serialized, and the protected constructor below restores
    /// it afterwards.
    /// </summary>
    [Serializable]
    public class SamlXmlParsingException : SamlException
    {
        public SamlXmlParsingException()
        {
        }

        public SamlXmlParsingException(string message) : base(message)
        {
        }

        public SamlXmlParsingException(string message, Exception inner) : base(message, inner)
        {
        }

        protected SamlXmlParsingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
