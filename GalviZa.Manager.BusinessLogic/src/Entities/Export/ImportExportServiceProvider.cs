/*
 * Import/export model of a SAML service provider's settings, with value equality over them.
 * Equals(object) checks the reference and the type, then the protected Equals compares the flags,
 * strings and nullable flags with ==. It hands the three service lists and the claim mappings to
 * helpers that compare by count and membership, so element order does not matter. GetHashCode
 * mixes the same scalars with only the counts of those collections, so objects that Equals treats
 * as equal get the same hash. HadCertificates takes part in neither.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using GalviZa.Manager.BusinessLogic.Converters;
using GalviZa.Manager.BusinessLogic.Logic.Services;

namespace GalviZa.Manager.BusinessLogic.Entities.Export
{
    public class ImportExportServiceProvider
    {
        public bool SignAssertions { get; set; }
        public bool EncryptAssertions { get; set; }
        public bool RequireSamlMessageDestination { get; set; }
        public bool? RequireAuthenticationRequestsSigned { get; set; }

        /// <summary>
        /// Write-only alias whose setter stores into RequireSamlMessageDestination, so input under
        /// either name fills the same flag. It has no getter, so nothing can read or compare it.
        /// </summary>
        [IgnorePropertyComparison]
        public bool RequireSamlRequestDestination
        {
            set { RequireSamlMessageDestination = value; }
        }

        public bool AllowIdpInitiatedSso { get; set; }
        public bool HadCertificates { get; set; }
        public IEnumerable<ImportExportSamlService> SingleLogoutServices { get; set; }
        public IEnumerable<ImportExportSamlService> AssertionConsumerServices { get; set; }
        public IEnumerable<ImportExportSamlService> ArtifactResolutionServices { get; set; }

        /// <summary>
        /// Read and written through ReadOnlyCollectionOfKeyValuePairConverter. AreClaimsEqual
        /// compares it by count and membership, not by order.
        /// </summary>
        [JsonConverter(typeof(ReadOnlyCollectionOfKeyValuePairConverter))]
        public IReadOnlyCollection<KeyValuePair<string, string>> ClaimMappings { get; set; }
        public string NameIdentifierFormat { get; set; }
    
        public string ArtifactDeliveryBindingType { get; set; }
        public bool? RequireSignedArtifactResponses { get; set; }
        public bool? RequireSignedArtifactResolveRequests { get; set; }

        /// <summary>
        /// Runs the checks in declaration order and returns false at the first difference. A
        /// nullable flag counts as equal only when both sides are null or both hold the same value.
        /// </summary>
        protected bool Equals(ImportExportServiceProvider other)
        {
            if (SignAssertions != other.SignAssertions)
                return false;

            if (EncryptAssertions != other.EncryptAssertions)
                return false;

            if (RequireSamlMessageDestination != other.RequireSamlMessageDestination)
                return false;

            if (RequireAuthenticationRequestsSigned != other.RequireAuthenticationRequestsSigned)
                return false;

            if (AllowIdpInitiatedSso != other.AllowIdpInitiatedSso)
                return false;

            if (!AreSingleLogoutServicesEqual(other.SingleLogoutServices))
                return false;

            if (!AreAssertionConsumerServicesEqual(other.AssertionConsumerServices))
                return false;

            if (!AreArtifactResolutionServicesEqual(other.ArtifactResolutionServices))
                return false;

            if (!AreClaimsEqual(other.ClaimMappings))
                return false;

            if (NameIdentifierFormat != other.NameIdentifierFormat)
                return false;

            if (ArtifactDeliveryBindingType != other.ArtifactDeliveryBindingType)
                return false;

            if (RequireSignedArtifactResponses != other.RequireSignedArtifactResponses)
                return false;

            if (RequireSignedArtifactResolveRequests != other.RequireSignedArtifactResolveRequests)
                return false;

            return true;
        }

        /// <summary>
        /// Both null counts as equal and exactly one null as unequal. Otherwise the counts must
        /// match and each of the other pairs must occur in ClaimMappings, matched on key and value
        /// by KeyValuePair equality.
        /// </summary>
        protected bool AreClaimsEqual(IEnumerable<KeyValuePair<string, string>> otherClaimMappings)
        {
            if (ClaimMappings == null && otherClaimMappings == null)
                return true;

            if (ClaimMappings == null)
                return false;

            if (otherClaimMappings == null)
                return false;

            // Materializes the argument once, so the count check and the loop below see the same
            // items.
            var otherList = otherClaimMappings.ToList();

            if (ClaimMappings?.Count() != otherList.Count)
                return false;

            // Only membership is checked, so with duplicates [a,a,b] and [a,b,b] still pass. Both
            // have count 3 and every element of the second appears in the first.
            foreach (var mapping in otherList)
            {
                if (!ClaimMappings.Contains(mapping))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Compares counts first. Both null gives null == null and falls through to the null
        /// checks, while null against an empty list gives null != 0 and returns false at once.
        /// After that, every element of otherSLOs must be found in SingleLogoutServices through the
        /// element type's Equals, in any order.
        /// </summary>
        protected bool AreSingleLogoutServicesEqual(IEnumerable<ImportExportSamlService> otherSLOs)
        {
            if (SingleLogoutServices?.Count() != otherSLOs?.Count())
                return false;

            if (SingleLogoutServices == null && otherSLOs == null)
                return true;

            if (SingleLogoutServices == null)
                return false;

            if (otherSLOs == null)
                return false;

            foreach (var otherSLO in otherSLOs)
            {
                if (!SingleLogoutServices.Contains(otherSLO))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the same count-then-membership comparison as AreSingleLogoutServicesEqual to
        /// AssertionConsumerServices.
        /// </summary>
        protected bool AreAssertionConsumerServicesEqual(IEnumerable<ImportExportSamlService> otherACSs)
        {
            if (AssertionConsumerServices?.Count() != otherACSs?.Count())
                return false;

            if (AssertionConsumerServices == null && otherACSs == null)
                return true;

            if (AssertionConsumerServices == null)
                return false;

            if (otherACSs == null)
                return false;

            foreach (var otherACS in otherACSs)
            {
                if (!AssertionConsumerServices.Contains(otherACS))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the same count-then-membership comparison to ArtifactResolutionServices.
        /// </summary>
        protected bool AreArtifactResolutionServicesEqual(IEnumerable<ImportExportSamlService> otherACSs)
        {
            if (ArtifactResolutionServices?.Count() != otherACSs?.Count())
                return false;

            if (ArtifactResolutionServices == null && otherACSs == null)
                return true;

            if (ArtifactResolutionServices == null)
                return false;

            if (otherACSs == null)
                return false;

            foreach (var otherACS in otherACSs)
            {
                if (!ArtifactResolutionServices.Contains(otherACS))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Requires the exact same runtime type before the field-by-field comparison, so a
        /// derived-class instance never equals a base instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (obj.GetType() != GetType())
                return false;

            return Equals((ImportExportServiceProvider)obj);
        }

        /// <summary>
        /// Collections add only their counts, which fits the order-insensitive Equals. For example,
        /// SignAssertions true and EncryptAssertions false give (1 * 397) ^ 0 = 397 after the
        /// second step.
        /// </summary>
        public override int GetHashCode()
        {
            // unchecked lets the multiply-by-397 chain wrap on overflow instead of throwing in a
            // checked build.
            unchecked
            {
                var hashCode = SignAssertions.GetHashCode();
                hashCode = (hashCode * 397) ^ EncryptAssertions.GetHashCode();
                hashCode = (hashCode * 397) ^ RequireSamlMessageDestination.GetHashCode();
                // A null value hashes to 0 through Nullable.GetHashCode, the same result the
                // HasValue checks below produce.
                hashCode = (hashCode * 397) ^ RequireAuthenticationRequestsSigned.GetHashCode();
                hashCode = (hashCode * 397) ^ (SingleLogoutServices != null ? SingleLogoutServices.Count() : 0);
                hashCode = (hashCode * 397) ^ (AssertionConsumerServices != null ? AssertionConsumerServices.Count() : 0);
                hashCode = (hashCode * 397) ^ (ArtifactResolutionServices != null ? ArtifactResolutionServices.Count() : 0);
                hashCode = (hashCode * 397) ^ (ClaimMappings != null ? ClaimMappings.Count() : 0);
                hashCode = (hashCode * 397) ^ (NameIdentifierFormat != null ? NameIdentifierFormat.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ArtifactDeliveryBindingType != null ? ArtifactDeliveryBindingType.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (RequireSignedArtifactResponses.HasValue ? RequireSignedArtifactResponses.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (RequireSignedArtifactResolveRequests.HasValue ? RequireSignedArtifactResolveRequests.GetHashCode() : 0);

                return hashCode;
            }
        }
    }
}
