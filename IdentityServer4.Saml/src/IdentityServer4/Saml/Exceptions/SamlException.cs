/*
 * Abstract base for the SAML exception types, so a single catch of SamlException also handles its
 * subclasses.
 */
using System;
using System.Runtime.Serialization;

namespace IdentityServer4.Saml.Exceptions
{
    /// <summary>
    /// Represents an exception within a Saml 2.0 exchange
    /// </summary>
    public abstract class SamlException : Exception
    {
        /// <summary>
        /// The class is abstract, so these public constructors can only be reached through a
        /// subclass's constructor chain.
        /// </summary>
        public SamlException()
        {
        }

        public SamlException(string message) : base(message)
        {
        }

        public SamlException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Derived serializable types chain their serialization constructors to this one.
        /// </summary>
        protected SamlException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
