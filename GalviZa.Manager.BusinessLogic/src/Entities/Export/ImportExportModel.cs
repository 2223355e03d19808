using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using GalviZa.Manager.BusinessLogic.Converters;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.BusinessLogic.Logic.Services;

namespace GalviZa.Manager.BusinessLogic.Entities.Export
{
    public class ImportExportMetadata
    {
        public DateTime ExportedAt { get; set; }
        public string ExportedBy { get; set; }
        public string ExportVersion { get; set; }
    }

    public class ImportExportModel : IAuthorizationResource
    {
        /// <summary>
        /// Fixed resource type used when this model is checked as an authorization resource.
        /// </summary>
        public string ResourceType => "importExportModel";
        /// <summary>
        /// Throws NullReferenceException if Metadata has been set to null, for example from a JSON
        /// document with "metadata": null.
        /// </summary>
        public string ResourceIdentifier => Metadata.ExportVersion;
        /// <summary>
        /// All collections start empty, so sections missing from an export read as empty lists
        /// rather than null.
        /// </summary>
        public ImportExportMetadata Metadata { get; set; } = new ImportExportMetadata();
        public List<ImportExportClient> Clients { get; set; } = new List<ImportExportClient>();
        public List<ImportExportIdentityResource> IdentityResources { get; set; } = new List<ImportExportIdentityResource>();
        public List<ImportExportProtectedResource> ProtectedResources { get; set; } = new List<ImportExportProtectedResource>();
        public List<ImportExportClaimType> ClaimTypes { get; set; } = new List<ImportExportClaimType>();
    }

    public class ImportExportProtectedResource
    {
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this protected resource is considered as resource 
        /// which requires explicit inclusion of 'resource indicator' in authorize request.
        /// Only such protected resources will be available to clients for the mentioned type of requests.
        /// </summary>
        /// <value>
        /// <c>true</c> if [require resource indicator] [the caller to include 'resource indicator' in authorize and token requests]; otherwise, <c>false</c>.
        /// </value>
        public bool RequireResourceIndicator { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this protected resource is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if enabled; otherwise, <c>false</c>.
        /// </value>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the scopes of the protected resource.
        /// </summary>
        public IReadOnlyCollection<ImportExportScope> Scopes { get; set; } = new List<ImportExportScope>();

        /// <summary>
        /// Gets or sets the claims allowed for the protected resource.
        /// </summary>
        /// <value>
        /// The claims.
        /// </value>
        public IReadOnlyCollection<string> AllowedClaims { get; set; }

        /// <summary>
        /// Gets or sets the custom properties for the API resource.
        /// </summary>
        /// <value>
        /// The properties.
        /// </value>
        public IReadOnlyDictionary<string, string> Properties { get; set; }

        /// <summary>
        ///  Gets the allowed access token signatures.
        /// </summary>
        public IReadOnlyCollection<string> AllowedAccessTokenSigningAlgorithms { get; set; }

        /// <summary>
        /// HadSecrets below is excluded from property comparison, so a difference in it is never
        /// reported as a conflict.
        /// </summary>
        public bool NonEditable { get; set; }

        [IgnorePropertyComparison]
        public bool HadSecrets { get; set; }
    }

    public class ImportExportRelyingParty
    {
        public string Realm { get; set; }
        public string TokenType { get; set; }
        public string SignatureAlgorithm { get; set; }
        public string DigestAlgorithm { get; set; }
        public string SamlNameIdentifierFormat { get; set; }

        /// <summary>
        /// ClaimMappings uses a custom converter because it is a read-only collection of key/value
        /// pairs rather than a dictionary, which keeps duplicate keys and order.
        /// </summary>
        [JsonConverter(typeof(ReadOnlyCollectionOfKeyValuePairConverter))]
        public IReadOnlyCollection<KeyValuePair<string, string>> ClaimMappings { get; set; }

        /// <summary>
        /// Value equality over every field. ClaimMappings is compared without regard to order.
        /// </summary>
        protected bool Equals(ImportExportRelyingParty other)
        {
            return
                string.Equals(Realm, other.Realm) &&
                string.Equals(TokenType, other.TokenType) &&
                string.Equals(SignatureAlgorithm, other.SignatureAlgorithm) &&
                string.Equals(DigestAlgorithm, other.DigestAlgorithm) &&
                string.Equals(SamlNameIdentifierFormat, other.SamlNameIdentifierFormat) &&
                AreClaimsEqual(other.ClaimMappings)
            ;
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
            // An exact type match is required, so a subclass instance never equals a base
            // instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((ImportExportRelyingParty)obj);
        }

        /// <summary>
        /// Multiply-xor with 397 over each field, where a null field counts as 0. ClaimMappings
        /// adds only its count, which equal parties always share, whatever the order or contents
        /// of the collections.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (Realm != null ? Realm.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (TokenType != null ? TokenType.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (SignatureAlgorithm != null ? SignatureAlgorithm.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DigestAlgorithm != null ? DigestAlgorithm.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (SamlNameIdentifierFormat != null ? SamlNameIdentifierFormat.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ClaimMappings != null ? ClaimMappings.Count : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// Two collections match when their counts are equal and every one of the other's pairs
        /// appears in this collection. Pairs are compared by both key and value. With duplicates
        /// the result depends on direction: [a,a,b] and [a,b,b] give different answers each way
        /// round.
        /// </summary>
        protected bool AreClaimsEqual(IEnumerable<KeyValuePair<string, string>> otherClaimMappings)
        {
            // Both null means equal. Exactly one null means not equal. An empty list is not
            // treated as null.
            if (ClaimMappings == null && otherClaimMappings == null)
            {
                return true;
            }

            if (ClaimMappings == null)
            {
                return false;
            }

            if (otherClaimMappings == null)
            {
                return false;
            }

            // The other sequence is copied to a list once, so it is enumerated once and can be
            // counted.
            var otherClaimMappingsList = otherClaimMappings.ToList();

            if (ClaimMappings.Count() != otherClaimMappingsList.Count)
            {
                return false;
            }

            foreach (var claim in otherClaimMappingsList)
            {
                if (!ClaimMappings.Contains(claim))
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// One SAML endpoint. Equality and hashing use all four fields, so two entries that differ only
    /// in Index are different services.
    /// </summary>
    public class ImportExportSamlService
    {
        public string Binding { get; set; }
        public string Location { get; set; }
        public bool IsDefault { get; set; }
        public int Index { get; set; }

        protected bool Equals(ImportExportSamlService other)
        {
            return string.Equals(Binding, other.Binding) && string.Equals(Location, other.Location) && IsDefault == other.IsDefault && Index == other.Index;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((ImportExportSamlService)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (Binding != null ? Binding.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Location != null ? Location.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ IsDefault.GetHashCode();
                // Index is mixed in directly, since an int is its own hash.
                hashCode = (hashCode * 397) ^ Index;
                return hashCode;
            }
        }
    }

    public class ImportExportScope
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Specifies whether the user can de-select of the scope (if displayed on the consent page)
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// Specifies whether the consent screen will emphasize this scope (if displayed on the consent page)
        /// </summary>
        public bool Emphasize { get; set; }

        /// <summary>
        /// Specifies whether the this scope shows up in the device discovery document.
        /// </summary>
        public bool ShowInDiscoveryDocument { get; set; } = true;

        /// <summary>
        /// Gets or sets the list of claims that will be included in the access token.
        /// </summary>
        /// <value>
        /// The claims.
        /// </value>
        public List<string> UserClaims { get; set; }
        
        /// <summary>
        /// Gets or sets the custom properties for the scope.
        /// </summary>
        /// <value>
        /// The properties.
        /// </value>
        public Dictionary<string, string> Properties { get; set; }

        /// <summary>
        /// Value equality. Claims and properties are compared as sets or maps, ignoring order.
        /// </summary>
        protected bool Equals(ImportExportScope other)
        {
            return
                string.Equals(Name, other.Name) &&
                string.Equals(DisplayName, other.DisplayName) &&
                string.Equals(Description, other.Description) &&
                Required == other.Required &&
                Emphasize == other.Emphasize &&
                ShowInDiscoveryDocument == other.ShowInDiscoveryDocument &&
                AreClaimsEqual(other.UserClaims) &&
                ArePropertiesEqual(other.Properties);
        }

        /// <summary>
        /// The count check comes first and covers the mixed null case, because null?.Count gives
        /// null, which differs from any number. After it, a null on either side means both are
        /// null. The null checks that follow cannot both fail once that holds. Membership is
        /// checked one way only, so duplicates can hide a difference: ["a","a"] equals ["a","b"]
        /// when this side is ["a","b"].
        /// </summary>
        protected bool AreClaimsEqual(List<string> otherUserClaims)
        {
            if (UserClaims?.Count != otherUserClaims?.Count)
            {
                return false;
            }

            if (UserClaims == null && otherUserClaims == null)
            {
                return true;
            }

            if (UserClaims == null)
            {
                return false;
            }

            if (otherUserClaims == null)
            {
                return false;
            }

            foreach (var otherClaim in otherUserClaims)
            {
                if (!UserClaims.Contains(otherClaim))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Equal counts plus every key matching with the same value, compared ordinally. Key order
        /// does not matter.
        /// </summary>
        protected bool ArePropertiesEqual(Dictionary<string, string> otherProperties)
        {
            if (Properties?.Count != otherProperties?.Count)
            {
                return false;
            }

            if (Properties == null && otherProperties == null)
            {
                return true;
            }

            if (Properties == null)
            {
                return false;
            }

            if (otherProperties == null)
            {
                return false;
            }

            foreach (var otherProperty in otherProperties)
            {
                if (!Properties.ContainsKey(otherProperty.Key))
                {
                    return false;
                }

                if (Properties.TryGetValue(otherProperty.Key, out var myValue) && myValue != otherProperty.Value)
                {
                    return false;
                }
            }

            return true;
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
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((ImportExportScope) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Equal scopes hash alike because properties and claims are sorted before hashing.
                // Unordered claims ["b","a"] and ["a","b"] both hash the string "a,b".
                var result = (Name != null ? Name.GetHashCode() : 0);
                result = (result * 397) ^ (DisplayName != null ? DisplayName.GetHashCode() : 0);
                result = (result * 397) ^ (Description != null ? Description.GetHashCode() : 0);
                result = (result * 397) ^ Required.GetHashCode();
                result = (result * 397) ^ Emphasize.GetHashCode();
                result = (result * 397) ^ ShowInDiscoveryDocument.GetHashCode();
                var props = 0;
                if (Properties != null)
                {
                    // Sorted by key, so dictionary order does not change the hash.
                    var kvpProperties = Properties.OrderBy(x => x.Key);
                    // kv.Key + '=' joins a string and a char, giving text such as "k=v". Entries
                    // are joined by commas, e.g. "a=1,b=2".
                    props = string.Join(',', kvpProperties.Select(kv => kv.Key + '=' + kv.Value)).GetHashCode();
                }
                var claims = 0;
                if (UserClaims != null)
                {
                    var claimsSorted = UserClaims.OrderBy(s => s);
                    claims = string.Join(",", claimsSorted).GetHashCode();
                }
                // Claims are mixed in before properties. Swapping these two lines changes every
                // hash, although equality is unaffected.
                result = (result * 397) ^ claims;
                result = (result * 397) ^ props;
                return result;
            }
        }
    }
}
