/*
 * Sets the default admin UI client, API scope and profile scope names, plus the token scheme names
 * accepted by default.
 */
namespace GalviZa.Manager.BusinessLogic.Constants;

public static class ConfigDefaults
{
    public const string DefaultAdminUIClientId = "admin_ui";
    public const string DefaultAdminUIScopeName = "admin_api";
    public const string DefaultAdminUIProfileScopeName = "admin_ui_profile";
    public static readonly string[] DefaultAdminUIJwtSchemes = { "Bearer", "DPoP" };
}
