/*
 * Exceptions for the build timestamp: one for a timestamp string that cannot be parsed, and one
 * for an assembly that carries no timestamp at all.
 */
using System;

namespace GalviZa.Manager.BusinessLogic
{
    internal class BuildTimeStampException : Exception
    {
        public BuildTimeStampException()
        { }

        public BuildTimeStampException(string message)
            : base(message)
        { }

        public BuildTimeStampException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
    
    internal class MissingBuildTimeStampException : Exception
    {
        /// <summary>
        /// The message is fixed, so callers learn only that the stamp is absent.
        /// </summary>
        public MissingBuildTimeStampException()
            : base("Build Time Stamp is missing, license validation can not complete")
        { }
    }
}
