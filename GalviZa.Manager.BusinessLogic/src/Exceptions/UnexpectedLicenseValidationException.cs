/*
 * Serializable exception that carries a caller-supplied message about license validation.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Exceptions;

[Serializable]
public class UnexpectedLicenseValidationException: Exception
{
    public UnexpectedLicenseValidationException(string msg) : base(msg)
    {
    }
}
