/*
 * Carries one webhook call's endpoint, user details and HTTP verb from a calling service to the
 * webhook service.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
    public class WebhookDataDto
    {
        public string EndpointUrl { get; set; }
        public string SubjectId { get; set; }
        public string Email { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Optional; registration confirmation leaves it null.
        /// </summary>
        public string? ServerSideSessionId { get; set; }
        public WebhookHTTPType HTTPAction { get; set; }
    }

    public enum WebhookHTTPType
    {
        POST,
        DELETE
    }
}
