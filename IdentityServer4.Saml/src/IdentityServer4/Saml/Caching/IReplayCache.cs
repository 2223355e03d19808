/*
 * Contract for recording message IDs and later checking whether an ID has already been recorded.
 */
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Caching
{
    public interface IReplayCache
    {
        Task<bool> IsInCache(string messageId);

        Task AddMessageId(string messageId);
    }
}
