/*
 * Exception type for failures involving encrypted SAML assertions. It adds no members and passes
 * each constructor's arguments unchanged to SamlException.
 */
using System;
using System.Runtime.Serialization;

namespace IdentityServer4.Saml.Exceptions
{
    [Serializable]
    public class SamlEncryptedAssertionException : SamlException
    {
        public SamlEncryptedAssertionException()
        {
        }

        public SamlEncryptedAssertionException(string message) : base(message)
        {
        }

        public SamlEncryptedAssertionException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Runtime serialization calls this constructor to rebuild the exception from stored data.
        /// </summary>
        protected SamlEncryptedAssertionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
