using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;

namespace GalviZa.Manager.BusinessLogic.Configuration.Options;

/// <summary>
/// The webhook client's credentials and the URL of each configured webhook (section "WebhookConfig").
/// </summary>
public class WebhookOptions
{
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
    public Dictionary<WebhookNames, WebhookValueOptions> Webhooks { get; set; } = new();
}
