namespace Cydetra.Saml.Caching;

/// <summary>
/// Remembers the ids of received messages.
/// </summary>
public interface IReplayCache
{
    Task<bool> IsInCache(string messageId);

    Task AddMessageId(string messageId);
}
