/*
 * Holds the public scope name of the admin UI as a compile-time constant.
 */
namespace GalviZa.Manager.BusinessLogic.Constants;

public class BootstrapScopesConstants
{
    public const string UiPublicScopeName = "admin_ui_public";
}
