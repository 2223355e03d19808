/*
 * Gives code the current UTC time through an injectable service.
 */
namespace IdentityServer4.Saml.Services.Interfaces
{
    public interface IDateTimeService
    {
        System.DateTime GetCurrentUtcDateTime();
    }
}
