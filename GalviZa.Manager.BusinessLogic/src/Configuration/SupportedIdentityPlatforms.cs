/*
 * Names the two supported identity platforms, Duende and OpenIddict; Duende is the zero default.
 */
namespace GalviZa.Manager.BusinessLogic.Configuration;
public enum SupportedIdentityPlatforms
{
    Duende,
    OpenIddict
}
