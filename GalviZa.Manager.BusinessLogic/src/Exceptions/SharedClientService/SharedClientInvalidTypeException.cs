/*
 * Exception whose message quotes the client type string that was rejected as invalid.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Exceptions.SharedClientService
{
    public class SharedClientInvalidTypeException : Exception
    {
        public SharedClientInvalidTypeException(string type) : base($"Invalid client type '{type}'")
        {
        }
    }
}
