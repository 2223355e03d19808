/*
 * Holds a snapshot of license details (holder, type, expiry, grace period, user and client limits
 * and remaining quotas) and compares instances by value.
 */
using System;

namespace GalviZa.Manager.Models
{
    /// <summary>
    /// Value equality over all ten properties. Init-only setters fix the values after
    /// construction, so the hash stays stable in sets and dictionaries.
    /// </summary>
    public class LicenseInfoOptions
    {
        public string Organisation { get; init; }

        public string LicenseType { get; init; }

        public DateTime? ExpirationDate { get; init; }

        public bool IsExpired { get; init; }

        public bool IsInGracePeriod { get; init; }

        public DateTime? GracePeriodExpiry { get; init; }

        public int? MaxUsers { get; init; }

        public int? MaxClients { get; init; }

        public int? UserQuotaRemaining { get; init; }

        public int? ClientQuotaRemaining { get; init; }

        /// <summary>
        /// Assumes other is non-null and of the same type; the public Equals checks both before
        /// calling it.
        /// </summary>
        private bool Equals(LicenseInfoOptions other)
        {
            return string.Equals(this.Organisation, other.Organisation) &&
                   string.Equals(this.LicenseType, other.LicenseType) &&
                   Equals(this.ExpirationDate, other.ExpirationDate) &&
                   Equals(this.GracePeriodExpiry, other.GracePeriodExpiry) &&
                   this.IsExpired == other.IsExpired &&
                   this.IsInGracePeriod == other.IsInGracePeriod &&
                   this.MaxUsers == other.MaxUsers &&
                   this.MaxClients == other.MaxClients &&
                   this.UserQuotaRemaining == other.UserQuotaRemaining &&
                   this.ClientQuotaRemaining == other.ClientQuotaRemaining;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact type match means a subclass instance never equals a base instance, even
            // with identical values.
            return obj.GetType() == this.GetType() && this.Equals((LicenseInfoOptions)obj);
        }

        /// <summary>
        /// Hashes seven of the ten properties; ExpirationDate, MaxUsers and MaxClients are left out
        /// but still compared in Equals, so equal instances keep equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            // Multiply-by-397 then XOR can overflow, and unchecked keeps that wrapping instead of
            // throwing in checked builds. Example: with both strings null, IsExpired true and
            // IsInGracePeriod false, the hash goes 0, 0, 1, then 397 before the date and quotas
            // are mixed in.
            unchecked
            {
                var hashCode = (this.Organisation != null ? this.Organisation.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.LicenseType != null ? this.LicenseType.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ this.IsExpired.GetHashCode();
                hashCode = (hashCode * 397) ^ this.IsInGracePeriod.GetHashCode();
                hashCode = (hashCode * 397) ^ this.GracePeriodExpiry.GetHashCode();
                hashCode = (hashCode * 397) ^ (this.UserQuotaRemaining.HasValue ? this.UserQuotaRemaining.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.ClientQuotaRemaining.HasValue ? this.ClientQuotaRemaining.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
