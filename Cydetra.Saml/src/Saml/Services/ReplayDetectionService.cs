using Cydetra.Saml.Caching;
using System;
using System.Threading.Tasks;

namespace Cydetra.Saml.Services
{
    /// <summary>
    /// Receive message replay detection for SAML AuthnRequest and Response messages.
    /// </summary>
    public class ReplayDetectionService : IReplayDetectionService
    {
        private readonly IReplayCache cache;

        /// <summary>
        /// Creates a new instance of the <see cref="ReplayDetectionService"/>.
        /// </summary>
        /// <param name="cache">SAML replay cache.</param>
        public ReplayDetectionService(IReplayCache cache)
        {
            this.cache = cache ?? throw new ArgumentNullException(nameof(cache));
        }

        /// <summary>
        /// Check to see if a message has been seen before.
        /// </summary>
        /// <param name="messageId">the replay identifier for this message.</param>
        /// <returns>True if the message has been replayed, false if this is a new message.</returns>
        public async Task<bool> IsReplayed(string messageId)
        {
            // A blank ID throws rather than counting as either new or replayed.
            if (string.IsNullOrWhiteSpace(messageId))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(messageId));
            }

            // The lookup and the add are two separate calls, so two requests carrying the same ID
            // at the same moment can both be reported as not replayed.
            if (await cache.IsInCache(messageId))
            {
                return true;
            }

            await cache.AddMessageId(messageId);
            return false;
        }
    }
}
