namespace GalviZa.Manager.BusinessLogic.Configuration.Options;

/// <summary>
/// One configured webhook.
/// </summary>
public class WebhookValueOptions
{
    public string Url { get; set; }
}
