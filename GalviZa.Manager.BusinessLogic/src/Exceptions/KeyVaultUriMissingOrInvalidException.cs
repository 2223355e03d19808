/*
 * Serializable exception for a missing or invalid Key Vault URI. It takes either a message alone
 * or a message plus the inner exception that caused it.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Exceptions
{
    [Serializable]
    public class KeyVaultUriMissingOrInvalidException : Exception
    {
        public KeyVaultUriMissingOrInvalidException(string msg) : base(msg)
        { }

        public KeyVaultUriMissingOrInvalidException(string message, Exception innerException) : base(message, innerException)
        { }
    }
}
