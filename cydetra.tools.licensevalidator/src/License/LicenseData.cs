/*
 * Parsed content of a license, whether it came from the JSON payload of the dotted format or from
 * legacy pipe-separated text. JsonProperty gives the short keys the JSON uses.
 */
using System;
using Newtonsoft.Json;

namespace cydetra.tools.licensevalidator.License
{
    public class LicenseData
    {
        [JsonProperty("auth")]
        public string AuthorityURL { get; set; }

        [JsonProperty("clients")]
        public int? MaxClients { get; set; }

        [JsonProperty("users")]
        public int? MaxUsers { get; set; }

        /// <summary>
        /// Nullable: with no exp value, Validate's expiry comparison is false and expiry is never
        /// reported.
        /// </summary>
        [JsonProperty("exp")]
        public DateTime? ExpiryDate { get; set; }

        [JsonProperty("iat")]
        public DateTime DateIssued { get; set; }

        [JsonProperty("org")]
        public string Organisation { get; set; }

        [JsonProperty("aud")]
        public LicenseAudience Audience { get; set; }

        [JsonProperty("type")]
        public LicenseType? LicenseType { get; set; }
    }
}
