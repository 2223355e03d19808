/*
 * Thrown by the claim value type switches when a value has no counterpart.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Mappers
{
    public class ClaimValueTypeMisMatchException : Exception
    {
        public ClaimValueTypeMisMatchException()
        {
        }
    }
}
