/*
 * Exception type for a failed import, whose three constructors pass the message and the inner
 * exception on to Exception.
 */
using System.Diagnostics.CodeAnalysis;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

[ExcludeFromCodeCoverage]
[Serializable]
public class ImportFailedException : Exception
{
    public ImportFailedException()
    {
    }

    public ImportFailedException(string message)
        : base(message)
    {
    }

    public ImportFailedException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
