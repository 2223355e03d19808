namespace GalviZa.Manager.BusinessLogic.Exceptions;

/// <summary>
/// Exception for webhook store.
/// </summary>
[Serializable]
public class WebhookStoreException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="WebhookStoreException"/> class.
    /// </summary>
    /// <param name="message">message.</param>
    public WebhookStoreException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="WebhookStoreException"/> class.
    /// </summary>
    /// <param name="message">message.</param>
    /// <param name="innerException">innerException.</param>
    public WebhookStoreException(
        string message,
        Exception innerException)
        : base(
            message,
            innerException)
    {
    }
}
