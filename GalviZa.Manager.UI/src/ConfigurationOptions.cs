/*
 * Holds the authority, UI and API addresses as plain settable strings.
 */
namespace GalviZa.Manager
{
    public class ConfigurationOptions
    {
        public string AuthorityUrl { get; set; }
        public string UiUrl { get; set; }
        public string ApiUrl { get; set; }
    }
}
