/*
 * Exception whose message includes the id of a shared client that was not found.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Exceptions.SharedClientService
{
    public class SharedClientNotFoundException : Exception
    {
        public SharedClientNotFoundException(string clientId) : base($"Shared client not found with ID: {clientId}")
        {
        }
    }
}
