/*
 * Exception type offering only the parameterless and message constructors of its base.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Entities.Exceptions
{
    public class ValidationException : Exception
    {
        public ValidationException()
        {
        }

        public ValidationException(string message)
            : base(message)
        {
        }
    }
}
