/*
 * Wraps any error raised while decoding or deserializing license data, keeping it as the inner
 * exception.
 */
using System;

namespace GalviZa.Manager.UI.Duende.License
{
    internal class FailedToDeserializeLicenseException : Exception
    {
        public FailedToDeserializeLicenseException(Exception innerException) : base("Failed to deserialize license", innerException)
        {
        }
    }
}
