/*
 * The five webhook event names, from MFA reset to bulk user registration.
 */
namespace GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks
{
    public enum WebhookNames
    {
        MfaReset,
        PasswordReset,
        UserRegistration,
        ServerSideSessionDelete,
        BulkUserRegistration
    }
}
