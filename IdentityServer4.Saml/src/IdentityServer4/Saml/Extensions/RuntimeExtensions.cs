using System;
using System.Runtime.InteropServices;

namespace IdentityServer4.Saml.Extensions
{
    public static class RuntimeExtensions
    {
        /// <summary>
        /// .NET Core and .NET 5 and later (descriptions starting ".NET" but not ".NET Framework"),
        /// ignoring case. Any other description returns false.
        /// </summary>
        public static bool IsDotNetCore() =>
            RuntimeInformation.FrameworkDescription.StartsWith(".NET", StringComparison.OrdinalIgnoreCase)
            && !RuntimeInformation.FrameworkDescription.StartsWith(".NET Framework", StringComparison.OrdinalIgnoreCase);
    }
}
