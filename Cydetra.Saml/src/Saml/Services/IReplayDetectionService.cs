namespace Cydetra.Saml.Services;

public interface IReplayDetectionService
{
    /// <summary>
    /// True when the message id was seen before; the id is remembered otherwise.
    /// </summary>
    Task<bool> IsReplayed(string messageId);
}
