/*
 * Holds configuration key names, the default static file path, and the admin UI client's
 * authorization code response type together with its default openid and offline_access scopes.
 */
namespace GalviZa.Manager.UI.Constants
{
    public static class AdminUiConstants
    {
        public static class Configuration
        {
            public const string AdminUIClientSecretKey = "AdminUIClientSecret";
            public const string AdminUIProfileCustomScopeNameKey = "AdminUIProfileCustomScopeName";
            public const string AdminUICustomScopeNameKey = "AdminUICustomScopeName";
            public const string AdminUIStaticFilePathDefaultValue = "/admin";
        }

        public static class AdminUIConfig
        {
            public const string ResponseType = "code";
            public static string[] scopes = ["openid", "offline_access"];
        }
    }
}
