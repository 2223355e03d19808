using System;
using System.Runtime.InteropServices;

namespace IdentityServer4.Saml.Extensions
{
    public static class RuntimeExtensions
    {
        /// <summary>
        /// Prefix match on the runtime description, ignoring case. Any other description returns
        /// false.
        /// </summary>
        public static bool IsDotNetCore() =>
            RuntimeInformation.FrameworkDescription.StartsWith(".NET Core", StringComparison.OrdinalIgnoreCase);
    }
}
