/*
 * Webhook payload that adds an array of users to the base fields.
 */
namespace GalviZa.Manager.BusinessLogic.Dtos.Webhook
{
    public class MultipleUserWebhookDataDto : BaseWebhookDataDto
    {
        public WebhookUserDto[] Users { get; set; }
    }
}
