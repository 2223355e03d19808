/*
 * Carries only a session identifier string, with no checks or logic.
 */
namespace GalviZa.Manager.BusinessLogic.Entities;

public class ServerSideSessionDeleteWebhookDto
{
    public string SessionId
    {
        get;
        set;
    }
}
