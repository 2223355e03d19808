using Microsoft.Extensions.Caching.Memory;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
    /// <summary>
    /// Typed reads and writes of one memory cache entry; a missing entry reads as the default.
    /// </summary>
    public static class Caching<T>
    {
        public static T CacheGet(IMemoryCache cache, string key) =>
            cache.TryGetValue(key, out T value) ? value : default;

        public static void CacheSet(IMemoryCache cache, string key, T value) => cache.Set(key, value);

        public static void CacheRemove(IMemoryCache cache, string key) => cache.Remove(key);
    }
}
