/*
 * HTTP methods a webhook can use, with display names equal to the member names.
 */
using System.ComponentModel.DataAnnotations;

namespace GalviZa.Manager.BusinessLogic.Dtos.Webhook
{
    public enum WebhookHTTPType
    {
        [Display(Name = "POST")]
        POST,
        [Display(Name = "DELETE")]
        DELETE
    }
}
