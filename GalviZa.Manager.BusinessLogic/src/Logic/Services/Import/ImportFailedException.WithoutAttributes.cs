/*
 * Exception for a failed import, with the three usual constructors: no arguments, a message, or a
 * message with an inner exception.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import
{
    public class ImportFailedException : Exception
    {
        public ImportFailedException() 
        {
        }

        public ImportFailedException(string message) 
            : base(message) 
        {
        }

        public ImportFailedException(string message, Exception innerException) 
            : base(message, innerException) 
        {
        }
    }
}
