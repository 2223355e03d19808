/*
 * Exception thrown when a required enforcer service cannot be resolved from the container,
 * optionally wrapping the original resolution failure as the inner exception.
 */
using System;

namespace Cydetra.Enforcer.AspNetCore
{
    [Serializable]
    public class MissingDependencyException : Exception
    {
        public MissingDependencyException() { }
        public MissingDependencyException(string message)
            : base(message)
        { }
        public MissingDependencyException(string message, Exception inner)
            : base(message, inner)
        { }
    }
}
