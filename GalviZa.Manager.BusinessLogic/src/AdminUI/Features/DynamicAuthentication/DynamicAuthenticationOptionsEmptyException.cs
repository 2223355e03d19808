/*
 * Thrown by ToDto when the options object matching the model's Type is null; the message names
 * which options were empty.
 */
using System;

namespace AdminUI.Features.DynamicAuthentication
{
    [Serializable]
    public class DynamicAuthenticationOptionsEmptyException : Exception
    {
        public DynamicAuthenticationOptionsEmptyException(string message) : base(message)
        {
        }

        public DynamicAuthenticationOptionsEmptyException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
