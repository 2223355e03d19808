/*
 * Declares two exception types, one for a relying party that was not found and one for a failed
 * relying-party update. Neither adds fields or behavior; each forwards message and inner exception
 * to Exception, so callers can only tell them apart by type.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Logic.Services;

public class WsFedRelyingPartyNotFoundException : Exception
{
    public WsFedRelyingPartyNotFoundException()
    {
    }

    public WsFedRelyingPartyNotFoundException(string message)
        : base(message)
    {
    }

    public WsFedRelyingPartyNotFoundException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

public class WsFedRelyingPartyUpdateFailedException : Exception
{
    public WsFedRelyingPartyUpdateFailedException()
    {
    }

    public WsFedRelyingPartyUpdateFailedException(string message)
        : base(message)
    {
    }

    public WsFedRelyingPartyUpdateFailedException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
