/*
 * Answers asynchronously whether a message ID has been seen before.
 */
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Services.Interfaces
{
    public interface IReplayDetectionService
    {
        Task<bool> IsReplayed(string messageId);
    }
}
