/*
 * Holds license details that can only be set when the object is created; each nullable value stays
 * null if it is not supplied.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Models
{
    public class LicenseInfo
    {
        public string? LicenseType { get; init; }
        public string? Organisation { get; init; }
        public DateTime? ExpiryDate { get; init; }
        public bool IsInGracePeriod { get; init; }
        public DateTime? GracePeriodExpiry { get; init; }
        public int? UserQuotaRemaining { get; init; }
        public int? ClientQuotaRemaining { get; init; }
    }
}
