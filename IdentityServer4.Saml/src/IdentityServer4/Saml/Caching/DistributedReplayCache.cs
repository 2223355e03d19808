/*
 * Implements replay detection on top of IDistributedCache, so every node sharing that cache sees
 * the same set of seen message IDs. The message ID itself is the cache key, and an entry expires
 * three hours after it is added.
 */
using Microsoft.Extensions.Caching.Distributed;
using System;
using System.Text;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Caching
{
    public class DistributedReplayCache : IReplayCache
    {
        private readonly IDistributedCache cache;

        public DistributedReplayCache(IDistributedCache cache)
        {
            this.cache = cache ?? throw new ArgumentNullException(nameof(cache));
        }

        public async Task<bool> IsInCache(string messageId)
        {
            if (String.IsNullOrWhiteSpace(messageId))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(messageId));

            // Any stored byte array, even an empty one, counts as present; only a missing key
            // returns false.
            var exists = await cache.GetAsync(messageId);
            return exists != null;
        }

        public Task AddMessageId(string messageId)
        {
            if (String.IsNullOrWhiteSpace(messageId))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(messageId));

            // Absolute expiry: three hours after AddMessageId the entry is gone and IsInCache
            // reports false again for that ID.
            var options = new DistributedCacheEntryOptions
            {
                AbsoluteExpirationRelativeToNow = TimeSpan.FromHours(3)
            };

            return cache.SetAsync(messageId, Encoding.UTF8.GetBytes(messageId), options);
        }
    }
}
