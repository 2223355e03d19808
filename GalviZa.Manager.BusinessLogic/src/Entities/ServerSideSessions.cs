/*
 * Plain webhook payload shapes: a user's identity fields, and a session id for deletion.
 */
namespace GalviZa.Manager.BusinessLogic.Entities;

public class WebHookDto
{
    public string Subject { get; set; }
    public string Email { get; set; }
    public string Username { get; set; }
}

public class ServerSideSessionDeleteWebhookDto
{
    public string SessionId { get; set; }
}
