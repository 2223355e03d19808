/*
 * Exception for import JSON that could not be read; ImportJsonReader raises it with the original
 * error as the inner exception.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

public class ReadImportJsonFailedException : Exception
{
    public ReadImportJsonFailedException()
    {
    }

    public ReadImportJsonFailedException(string message) : base(message)
    {
    }

    public ReadImportJsonFailedException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
