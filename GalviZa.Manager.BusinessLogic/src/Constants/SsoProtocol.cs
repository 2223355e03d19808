/*
 * The three single sign-on protocols, with implicit underlying values 0, 1 and 2.
 */
namespace GalviZa.Manager.BusinessLogic.Constants;

public enum SsoProtocol
{
    OIDC,
    SAML,
    WS_FED
}
