/*
 * Maps each WebhookNames value to its webhook settings: target URL, scope name and an enabled
 * flag. Because the map is a dictionary, each name has at most one entry.
 */
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Dtos.Webhook;

public class WebhookConfigurationDto
{
    public Dictionary<WebhookNames, WebhookDto> Webhooks { get; set; }
}

public class WebhookDto
{
    public string Url { get; set; }
    public string ScopeName { get; set; }
    public bool Enabled { get; set; }
}
