/*
 * Carries a server-side session and its user, with value equality over scheme, user identifier,
 * user name and the three timestamps. SessionId takes part in neither Equals nor GetHashCode, so
 * two sessions that differ only in id compare equal and hash alike.
 */
namespace GalviZa.Manager.Models;

public class ServerSideSessionDto
{
    /// <summary>
    /// Session id
    /// </summary>
    public string? SessionId { get; set; }
    /// <summary>
    /// Authentication scheme
    /// </summary>
    public string? Scheme { get; set; }
    /// <summary>
    /// User
    /// </summary>
    public ServerSideSessionUserDto User { get; set; }
    /// <summary>
    /// Created
    /// </summary>
    public DateTime Created { get; set; }
    /// <summary>
    /// Expires
    /// </summary>
    public DateTime? Expires { get; set; }
    /// <summary>
    /// Renewed
    /// </summary>
    public DateTime Renewed { get; set; }

    /// <summary>
    /// The string comparisons are ordinal and treat two nulls as equal; this overload reads User on
    /// both sides without a null check.
    /// </summary>
    protected bool Equals(ServerSideSessionDto other)
    {
        return string.Equals(Scheme, other.Scheme) && string.Equals(User.Identifier, other.User.Identifier) && string.Equals(User.Name, other.User.Name) && Created.Equals(other.Created) && Expires.Equals(other.Expires) && Renewed.Equals(other.Renewed);
    }

    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(null, obj)) return false;
        if (ReferenceEquals(this, obj)) return true;
        // An exact runtime type match is required, so an instance of a derived type never equals
        // an instance of this base type.
        return obj.GetType() == this.GetType() && Equals((ServerSideSessionDto)obj);
    }

    public override int GetHashCode()
    {
        // unchecked lets the multiply-and-XOR steps wrap on overflow instead of throwing in
        // checked builds.
        unchecked
        {
            // Null values contribute 0, e.g. with Scheme and User both null the hash is still 0
            // after three steps, and only the timestamps change it.
            var hashCode = (Scheme != null ? Scheme.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (User?.Identifier != null ? User.Identifier.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (User?.Name != null ? User.Name.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ Created.GetHashCode();
            hashCode = (hashCode * 397) ^ Expires.GetHashCode();
            hashCode = (hashCode * 397) ^ Renewed.GetHashCode();
            return hashCode;
        }
    }
}

/// <summary>
/// User details for a session; only Identifier and Name take part in session equality.
/// </summary>
public class ServerSideSessionUserDto
{
    /// <summary>
    /// User Identifier
    /// </summary>
    public string? Identifier { get; set; }
    /// <summary>
    /// User name
    /// </summary>
    public string? Name { get; set; }
}
