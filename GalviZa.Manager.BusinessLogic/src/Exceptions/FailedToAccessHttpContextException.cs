/*
 * Serializable exception that takes a caller-supplied message about failing to reach the HTTP
 * context.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Exceptions
{
    [Serializable]
    public class FailedToAccessHttpContextException : Exception
    {
        public FailedToAccessHttpContextException(string msg) : base(msg)
        { }
    }
}
