/*
 * Signals an invalid database type, and offers the four standard exception constructors, all of
 * which pass their arguments to Exception.
 */
using System.Runtime.Serialization;

namespace GalviZa.Manager.Api.MigrationRunner
{
    public class InvalidDatabaseTypeException : Exception
    {
        public InvalidDatabaseTypeException()
        {
        }

        public InvalidDatabaseTypeException(string message)
            : base(message)
        {
        }

        public InvalidDatabaseTypeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data by passing SerializationInfo and
        /// StreamingContext to the base class.
        /// </summary>
        protected InvalidDatabaseTypeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
