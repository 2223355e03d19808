/*
 * Plain exception type whose three constructors mirror those of System.Exception, forwarding any
 * message and inner exception unchanged to the base.
 */
using System;

namespace GalviZa.Manager.UI.DatabaseTools.Exceptions
{
    public class InvalidMigrationException : Exception
    {
        public InvalidMigrationException()
        {
        }

        public InvalidMigrationException(string message) : base(message)
        {
        }

        public InvalidMigrationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
