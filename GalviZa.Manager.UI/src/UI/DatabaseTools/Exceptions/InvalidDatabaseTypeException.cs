/*
 * Exception type carrying no extra data: its three constructors pass an optional message and inner
 * exception straight to System.Exception.
 */
using System;

namespace GalviZa.Manager.UI.DatabaseTools.Exceptions
{
    public class InvalidDatabaseTypeException : Exception
    {
        public InvalidDatabaseTypeException()
        {
        }

        public InvalidDatabaseTypeException(string message) : base(message)
        {
        }

        public InvalidDatabaseTypeException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
