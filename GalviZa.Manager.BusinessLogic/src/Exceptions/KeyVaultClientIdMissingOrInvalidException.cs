/*
 * Serializable exception for a missing or invalid Key Vault client id. It is built either with no
 * message or with a message and an inner exception.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Exceptions
{
    [Serializable]
    public class KeyVaultClientIdMissingOrInvalidException : Exception
    {
        public KeyVaultClientIdMissingOrInvalidException() : base() { }
        public KeyVaultClientIdMissingOrInvalidException(string message, Exception innerException) : base(message, innerException) { }
    }
}
