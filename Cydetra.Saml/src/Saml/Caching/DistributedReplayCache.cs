using System.Text;
using Microsoft.Extensions.Caching.Distributed;

namespace Cydetra.Saml.Caching;

/// <summary>
/// Keeps message ids for three hours in the distributed cache; a farm of servers needs a shared
/// cache for replays to be seen across servers.
/// </summary>
public class DistributedReplayCache : IReplayCache
{
    private readonly IDistributedCache cache;

    public DistributedReplayCache(IDistributedCache cache)
    {
        this.cache = cache ?? throw new ArgumentNullException(nameof(cache));
    }

    public async Task<bool> IsInCache(string messageId)
    {
        if (string.IsNullOrWhiteSpace(messageId))
        {
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(messageId));
        }

        return await cache.GetAsync(messageId) != null;
    }

    public Task AddMessageId(string messageId)
    {
        if (string.IsNullOrWhiteSpace(messageId))
        {
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(messageId));
        }

        return cache.SetAsync(messageId, Encoding.UTF8.GetBytes(messageId), new DistributedCacheEntryOptions
        {
            AbsoluteExpirationRelativeToNow = TimeSpan.FromHours(3)
        });
    }
}
