using System;

namespace Cydetra.Enforcer.AspNetCore.PIP
{
    /// <summary>
    /// Exception thrown for issues with <see cref="Cydetra.Enforcer.AspNetCore.PEP.RazorUnresolvedAdviceDenyHandler{T}"/> projects
    /// </summary>
    public class InvalidModelTypeException : Exception
    {
        /// <summary>
        /// Create a new instance of <see cref="InvalidModelTypeException"/>
        /// </summary>
        public InvalidModelTypeException(string message)
            :base(message)
        {
        }
    }
}
