/*
 * Two exceptions for the build date. One covers stamp text that does not parse; the other carries
 * a fixed message for an assembly with no stamp. Both derive directly from Exception.
 */
using System;

namespace cydetra.tools.licensevalidator
{
    [Serializable]
    public class BuildTimeStampException : Exception
    {
        public BuildTimeStampException() { }

        public BuildTimeStampException(string message) : base(message) { }

        public BuildTimeStampException(string message, Exception innerException) : base(message, innerException) { }
      
    }

    [Serializable]
    public class MissingBuildTimeStampException : Exception
    {
        public MissingBuildTimeStampException() : base("Build Time Stamp is missing, license validation can not complete") { }
    }

}
