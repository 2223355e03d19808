/*
 * Action names for permission checks. As const strings, they are compiled into every caller, so
 * changing a value means rebuilding those callers.
 */
namespace GalviZa.Manager.BusinessLogic;

public static class EnforcerActions
{
    public const string View = "view";
    public const string Create = "create";
    public const string Update = "update";
    public const string Delete = "delete";
    public const string ApplyClaim = "applyClaim";
}
