using IdentityServer4.Saml.Caching;
using IdentityServer4.Saml.Services.Interfaces;
using System;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Services
{
    /// <summary>
    /// Default implementation of <see cref="IReplayDetectionService"/>.
    /// </summary>
    /// <seealso cref="IdentityServer4.Saml.Services.Interfaces.IReplayDetectionService" />
    /// <exception cref="ArgumentNullException">cache.</exception>
    /// <exception cref="ArgumentException">Value cannot be null or whitespace. - messageId.</exception>
    public class ReplayDetectionService : IReplayDetectionService
    {
        private readonly IReplayCache cache;
        /// <summary>
        /// Initializes a new instance of the <see cref="ReplayDetectionService" /> class.
        /// </summary>
        /// <param name="cache">The cache service.</param>
        public ReplayDetectionService(IReplayCache cache)
        {
            this.cache = cache ?? throw new ArgumentNullException(nameof(cache));
        }

        /// <summary>
        /// Determines if a message id has been seen, and if not, records the use of the value in the cache.
        /// </summary>
        /// <param name="messageId">The message id.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">Value cannot be null or whitespace. - messageId.</exception>
        public async Task<bool> IsReplayed(string messageId)
        {
            // Blank ids are refused, since they would all share one cache entry and every message
            // after the first would count as a replay.
            if (String.IsNullOrWhiteSpace(messageId)) throw new ArgumentException("Value cannot be null or whitespace.", nameof(messageId));

            // The check and the add are separate awaits, so two concurrent requests with the same
            // id can both pass.
            if (await cache.IsInCache(messageId))
            {
                return true;
            }

            // The id is recorded only on first sight, and from then on every call with it returns
            // true.
            await cache.AddMessageId(messageId);
            return false;
        }
    }
}
