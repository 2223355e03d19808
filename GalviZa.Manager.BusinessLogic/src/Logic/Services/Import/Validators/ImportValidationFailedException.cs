/*
 * Exception for an import that failed validation, with the standard no-argument, message, and
 * message-plus-inner-exception constructors.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators;

public class ImportValidationFailedException : Exception
{
    public ImportValidationFailedException()
    {
    }

    public ImportValidationFailedException(string message) : base(message)
    {
    }

    public ImportValidationFailedException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
