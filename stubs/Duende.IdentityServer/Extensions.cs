// Stand-in for the identity server's collection extensions (Duende IdentityServer, and IdentityServer4 4.x where built with IS4).
using System.Collections.Generic;
using System.Linq;

#if IS4
namespace IdentityServer4.Extensions
#else
namespace Duende.IdentityServer.Extensions
#endif
{
    public static class IEnumerableExtensions
    {
        /// <summary>True when the list is null or holds nothing.</summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> list) => list == null || !list.Any();
    }
}
