/*
 * Turns any object into indented JSON for log output. It uses one settings instance, built once in
 * the static constructor and shared by every Serialize call.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IdentityServer4.Saml.Logging
{
#pragma warning disable 1591
    internal static class LogSerializer
    {
        private static readonly JsonSerializerSettings JsonSettings;

        static LogSerializer()
        {
            // Members whose value is null are left out, and dates are written in ISO 8601 form.
            JsonSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                Formatting = Formatting.Indented
            };
            // Enums are written by name rather than as numbers.
            JsonSettings.Converters.Add(new StringEnumConverter());
        }

        public static string Serialize(object logObject)
        {
            return JsonConvert.SerializeObject(logObject, JsonSettings);
        }
    }
}
