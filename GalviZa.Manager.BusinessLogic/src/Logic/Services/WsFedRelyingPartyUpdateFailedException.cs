/*
 * Exception for a WS-Federation relying party whose update failed; its three constructors hand the
 * message and inner exception unchanged to Exception.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
    public class WsFedRelyingPartyUpdateFailedException : Exception
    {
        public WsFedRelyingPartyUpdateFailedException()
        {
        }

        public WsFedRelyingPartyUpdateFailedException(string message) : base(message)
        {
        }

        public WsFedRelyingPartyUpdateFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
