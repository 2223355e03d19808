/*
 * Holds the fields shared by webhook payloads: the endpoint URL, the server-side session id, and
 * the HTTP action type.
 */
namespace GalviZa.Manager.BusinessLogic.Dtos.Webhook
{
    public class BaseWebhookDataDto
    {
        public string EndpointUrl { get; set; }
        public string ServerSideSessionId { get; set; }
        public WebhookHTTPType HttpAction { get; set; }
    }
}
