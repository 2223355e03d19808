/*
 * Identifies one user in a webhook payload by subject id, email and username.
 */
namespace GalviZa.Manager.BusinessLogic.Dtos.Webhook
{
    public class WebhookUserDto
    {
        public string SubjectId { get; set; }
        public string Email { get; set; }
        public string UserName { get; set; }
    }
}
