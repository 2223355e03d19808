/*
 * Serializable exception named for options deserialization failures, with parameterless, message
 * and message-plus-inner constructors forwarding to Exception.
 */
using System;

namespace AdminUI.Features.DynamicAuthentication
{
    [Serializable]
    public class DynamicAuthOptionsDeserializationException : Exception
    {
        public DynamicAuthOptionsDeserializationException()
        {

        }
        public DynamicAuthOptionsDeserializationException(string message) : base(message)
        {
        }

        public DynamicAuthOptionsDeserializationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
