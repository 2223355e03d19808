/*
 * Carries a server-side session and its user's identifier and name, with value equality over the
 * scheme, the user and the three timestamps so sessions can be compared by content.
 */
using System;
using System.Text.Json.Serialization;

namespace GalviZa.Manager.Models
{
    public class ServerSideSessionDto
    {
        public string SessionId { get; set; }
        public string Scheme { get; set; }
        public ServerSideSessionUserDto User { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Expires { get; set; }
        public DateTime Renewed { get; set; }

        /// <summary>
        /// SessionId is not part of the comparison, so two sessions with different ids but the same
        /// scheme, user and times count as equal.
        /// </summary>
        protected bool Equals(ServerSideSessionDto other)
        {
            return string.Equals(Scheme, other.Scheme) && string.Equals(User.Identifier, other.User.Identifier) && string.Equals(User.Name, other.User.Name) && Created.Equals(other.Created) && Expires.Equals(other.Expires) && Renewed.Equals(other.Renewed);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requiring the exact same runtime type keeps a derived instance from equalling a base
            // one.
            return obj.GetType() == this.GetType() && Equals((ServerSideSessionDto)obj);
        }

        public override int GetHashCode()
        {
            // Folds the same fields that Equals compares, using the multiply-by-397-and-xor
            // pattern; a null string contributes 0.
            return (((((((((Scheme != null ? Scheme.GetHashCode() : 0) * 397) ^ (User?.Identifier != null ? User.Identifier.GetHashCode() : 0)) * 397) ^ (User?.Name != null ? User.Name.GetHashCode() : 0)) * 397) ^ Created.GetHashCode()) * 397) ^ Expires.GetHashCode()) * 397 ^ Renewed.GetHashCode();
        }
    }

    public class ServerSideSessionUserDto
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
    }
}
