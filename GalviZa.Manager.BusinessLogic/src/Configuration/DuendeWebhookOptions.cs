using GalviZa.Manager.BusinessLogic.Configuration.Options;

namespace GalviZa.Manager.BusinessLogic.Configuration;

/// <summary>
/// The webhook options as the Duende settings bind them.
/// </summary>
public class DuendeWebhookOptions : WebhookOptions
{
}
