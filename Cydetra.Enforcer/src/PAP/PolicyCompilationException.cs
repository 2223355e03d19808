using System;

namespace Cydetra.Enforcer.PAP
{
    /// <summary>
    /// Thrown when a policy cannot be read or compiled
    /// </summary>
    public class PolicyCompilationException : Exception
    {
        public PolicyCompilationException(string message)
            : base(message)
        {
        }

        public PolicyCompilationException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
