using System;
using System.Text.Json.Serialization;

namespace GalviZa.Manager.BusinessLogic.License
{
    /// <summary>
    /// Defines the license details.
    /// </summary>
    /// <example>
    /// <code>
    /// string automaticAuthorityURL (nullable)
    /// int? maximumClients, 
    /// int? maximumUsers, 
    /// DateTime dateIssued, 
    /// DateTime? expiryDate, 
    /// LicenseAudience audience, 
    /// LicenseType licenseType,
    /// </code>
    /// </example>
    /// <remarks>
    /// Keys can be string, DateTime, int or Enum objects.
    /// </remarks>
    public class LicenseData
    {
        /// <summary>
        /// Short JSON names must match the signed payload keys exactly.
        /// </summary>
        [JsonPropertyName("auth")]
        public string AuthorityURL { get; set; }

        [JsonPropertyName("clients")]
        public int? MaxClients { get; set; } // For difference between 0 and never issued we have nullable type

        [JsonPropertyName("users")]
        public int? MaxUsers { get; set; }

        /// <summary>
        /// Null marks a perpetual licence, which is then limited by the build date instead.
        /// </summary>
        [JsonPropertyName("exp")]
        public DateTime? ExpiryDate { get; set; }

        /// <example>
        /// double secondsSinceEpoch = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
        /// </example>
        [JsonPropertyName("iat")]
        public DateTime DateIssued { get; set; }

        [JsonPropertyName("org")]
        public string Organisation { get; set; }

        [JsonPropertyName("aud")]
        public LicenseAudience Audience { get; set; }

        [JsonPropertyName("type")]
        public LicenseType? LicenseType { get; set; } // allow upgrading from a Demo license so need to allow for null here

        /// <summary>
        /// Worked out during validation, never read from the payload.
        /// </summary>
        [JsonIgnore]
        public bool IsInGracePeriod { get; set; }
    }
}
