/*
 * Base error for license checks; the constructors are internal, so other assemblies can catch it
 * but only this assembly creates instances.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.License;

public class InvalidLicenseException : Exception
{
    internal InvalidLicenseException()
    {
    }

    internal InvalidLicenseException(string message)
        : base(message)
    {
    }

    internal InvalidLicenseException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
