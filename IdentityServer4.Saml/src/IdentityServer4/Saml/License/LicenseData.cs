/*
 * License contents as read by Json.NET, with each property bound to a short JSON key such as "exp"
 * or "aud".
 */
using System;
using Newtonsoft.Json;

namespace IdentityServer4.Saml.License
{
    using System;

    public class LicenseData
    {
        [JsonProperty("auth")]
        public string AuthorityURL { get; set; }
        [JsonProperty("clients")]
        public int? MaxClients { get; set; }
        [JsonProperty("users")]
        public int? MaxUsers { get; set; }
        /// <summary>
        /// ExpiryDate and LicenseType stay null when their keys are absent, while a missing "iat"
        /// leaves DateIssued at default(DateTime).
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
