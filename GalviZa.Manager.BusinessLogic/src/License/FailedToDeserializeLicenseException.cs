/*
 * Wraps an error from reading license data and keeps it as the inner exception.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.License;

internal class FailedToDeserializeLicenseException : Exception
{
    public FailedToDeserializeLicenseException(Exception innerException)
        : base($"Failed to deserialize license", innerException)
    {
    }
}
