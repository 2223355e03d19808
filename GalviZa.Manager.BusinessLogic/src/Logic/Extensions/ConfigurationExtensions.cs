using Microsoft.Extensions.Configuration;

namespace GalviZa.Manager.BusinessLogic.Logic.Extensions
{
    public static class ConfigurationExtensions
    {
        public static string TryGetValue(this IConfiguration configuration, string key, string defaultValue)
        {
            // GetValue only falls back when the key is absent, so a key set to an empty or blank
            // string still arrives here.
            string value = configuration.GetValue<string>(key, defaultValue);

            // A blank configured value is treated as missing, so the default also replaces "" and
            // "   ".
            return !string.IsNullOrWhiteSpace(value) ? value : defaultValue;
        }

        /// <summary>
        /// The typed form: strings follow the rule above, other types fall back only when the key is absent.
        /// </summary>
        public static T TryGetValue<T>(this IConfiguration configuration, string key, T defaultValue) =>
            defaultValue is string text
                ? (T)(object)configuration.TryGetValue(key, text)
                : configuration.GetValue(key, defaultValue);
    }
}
