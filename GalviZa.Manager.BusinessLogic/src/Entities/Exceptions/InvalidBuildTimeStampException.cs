/*
 * Exception type with the three usual Exception constructors, each passing its message and inner
 * exception to the base class.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Entities.Exceptions
{
    public class InvalidBuildTimeStampException : Exception
    {
        public InvalidBuildTimeStampException()
        {
        }

        public InvalidBuildTimeStampException(string message) : base(message)
        {
        }

        public InvalidBuildTimeStampException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
