/*
 * Defines the three service URLs bound as settings, plus constants for OpenID Connect sign-in: the
 * "code" response type for the authorization code flow, four requested scopes including
 * offline_access for refresh tokens, and the configuration key that names the client secret.
 */
namespace GalviZa.Manager.UI
{
    public class ConfigurationOptions
    {
        public string AuthorityUrl { get; set; }
        public string UiUrl { get; set; }
        public string ApiUrl { get; set; }
    }

    public static class Constants
    {
        public static class AdminUIConfig
        {
            public const string ResponseType = "code";

            public static string[] scopes ={ 
                                             "openid", 
                                             "admin_api", 
                                             "admin_ui_profile", 
                                             "offline_access" 
                                          };
        }

        public static class Configuration
        {
            public const string AdminUIClientSecretKey = "AdminUIClientSecret";
        }
    }
}
