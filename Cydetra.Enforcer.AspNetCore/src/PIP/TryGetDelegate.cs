using Microsoft.Extensions.Primitives;

namespace Cydetra.Enforcer.AspNetCore.PIP
{
    /// <summary>
    /// Define the shape of methods used to obtain head and query values from an HTTPRequest
    /// </summary>
    internal delegate bool TryGetDelegate(string key, out StringValues values);
}
