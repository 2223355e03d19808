/*
 * Webhook settings key, plus a default client id and a scope name that share the same text.
 */
namespace GalviZa.Manager.BusinessLogic.Constants;

public static class WebhookConstants
{
    public const string WebhooksKey = "webhooks";
    public const string DefaultWebhooksClientId = "admin_ui_webhooks";
    public const string WebhooksScopeName = "admin_ui_webhooks";
}
