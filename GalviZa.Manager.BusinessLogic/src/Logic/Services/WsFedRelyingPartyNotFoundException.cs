/*
 * Exception for a WS-Federation relying party that cannot be found; its three constructors pass
 * message and inner exception straight to Exception.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
    public class WsFedRelyingPartyNotFoundException : Exception
    {
        public WsFedRelyingPartyNotFoundException()
        {
        }

        public WsFedRelyingPartyNotFoundException(string message) : base(message)
        {
        }

        public WsFedRelyingPartyNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
