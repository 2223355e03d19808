/*
 * Lists the token kinds the Admin UI supports: Bearer, DPoP, or All.
 */
namespace GalviZa.Manager.BusinessLogic.Configuration;

public enum AdminUiSupportedTokens
{
    All,
    Bearer,
    DPoP
}
