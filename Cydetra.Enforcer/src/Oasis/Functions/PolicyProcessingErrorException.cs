using System;

namespace Cydetra.Enforcer.Oasis.Functions
{
    /// <summary>
    /// Thrown when a value cannot be processed as a policy function asks, such as a string that is no integer
    /// </summary>
    public class PolicyProcessingErrorException : Exception
    {
        public PolicyProcessingErrorException(string message)
            : base(message)
        {
        }
    }
}
