/*
 * Webhook payload for one user, adding subject id, email and username to the base fields.
 */
namespace GalviZa.Manager.BusinessLogic.Dtos.Webhook
{
    public class SingleUserWebhookDataDto : BaseWebhookDataDto
    {
        public string SubjectId { get; set; }
        public string Email { get; set; }
        public string UserName { get; set; }
    }
}
