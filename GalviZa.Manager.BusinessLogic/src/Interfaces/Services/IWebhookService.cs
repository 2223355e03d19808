/*
 * Runs a webhook with any payload derived from BaseWebhookDataDto and returns a success flag.
 */
using GalviZa.Manager.BusinessLogic.Dtos.Webhook;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services;

public interface IWebhookService
{
    Task<bool> ExecuteWebhook<TDto>(TDto data) where TDto : BaseWebhookDataDto;
}
