/*
 * Value object for one SAML endpoint: binding, location, index and default flag. It is built from
 * a stored Service entity or from raw values, and two instances are equal when all four fields
 * match.
 */
using GalviZa.Manager.BusinessLogic.Logic.Services.Saml;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Saml
{
    /// <summary>
    /// Maps from Service to ISamlService
    /// </summary>
    public class SamlService : ISamlService
    {
        public SamlService(Service service) : this(service.Binding, service.Location, service.Index, service.IsDefault)
        {
        }

        public SamlService(string binding, string location, int index, bool isDefault)
        {
            Binding = binding;
            Location = location;
            IsDefault = isDefault;
            Index = index;
        }

        public string Binding { get; set; }
        public string Location { get; set; }
        public bool IsDefault { get; set; }

        /// <summary>
        /// Index is get-only but the other three properties have setters. All four feed
        /// GetHashCode, so changing one on an instance already used as a hash key puts it in the
        /// wrong bucket.
        /// </summary>
        public int Index { get; }

        protected bool Equals(SamlService other)
        {
            return string.Equals(Binding, other.Binding)
                   && string.Equals(Location, other.Location)
                   && IsDefault == other.IsDefault
                   && Index == other.Index;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime type must match, so a subclass instance never equals a base
            // SamlService with the same fields.
            if (obj.GetType() != GetType()) return false;
            return Equals((SamlService) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Binding != null ? Binding.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (Location != null ? Location.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ IsDefault.GetHashCode();
                hashCode = (hashCode * 397) ^ Index;
                return hashCode;
            }
        }

        public override string ToString()
        {
            // Doubled braces emit literal braces, so index 0, binding b and location l render as
            // "{ [0]b l }".
            return $"{{ [{Index}]{Binding} {Location} }}";
        }
    }
}
