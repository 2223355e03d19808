namespace GalviZa.Manager.Models;

/// <summary>
/// A server side session. Similar to the ClaimsPrincipal that is passed to the login method.
/// </summary>
public class ServerSideSessionDto
{
    /// <summary>
    /// Gets the identifier.
    /// </summary>
    public string SessionId { get; set; } = null!;

    /// <summary>
    /// Gets the scheme. Used in management user interface only.
    /// </summary>
    public string? Scheme { get; set; }

    /// <summary>
    /// Gets the user.
    /// </summary>
    public ServerSideSessionUserDto User { get; set; } = null!;

    /// <summary>
    /// Gets the created.
    /// </summary>
    public DateTime Created { get; set; }

    /// <summary>
    /// Gets the expiration.
    /// </summary>
    public DateTime? Expires { get; set; }

    /// <summary>
    /// Gets the renewed.
    /// </summary>
    public DateTime Renewed { get; set; }

    /// <summary>
    /// Equality compares the scheme, the user's identifier and name, and the timestamps. SessionId
    /// is not part of the comparison.
    /// </summary>
    protected bool Equals(ServerSideSessionDto other)
    {
        return Scheme == other.Scheme && User.Identifier == other.User.Identifier && User.Name == other.User.Name && Created.Equals(other.Created) && Expires.Equals(other.Expires) && Renewed.Equals(other.Renewed);
    }

    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(null, obj)) return false;
        if (ReferenceEquals(this, obj)) return true;
        return obj.GetType() == GetType() && Equals((ServerSideSessionDto)obj);
    }

    /// <summary>
    /// Combines fields with multiplier 397 inside unchecked, so integer overflow wraps around
    /// instead of throwing.
    /// </summary>
    public override int GetHashCode()
    {
        unchecked
        {
            var hashCode = User?.Identifier?.GetHashCode() ?? 0;
            hashCode = ((hashCode * 397) ^ (Scheme != null ? Scheme.GetHashCode() : 0));
            hashCode = ((hashCode * 397) ^ (User?.Name?.GetHashCode() ?? 0));
            hashCode = ((hashCode * 397) ^ Created.GetHashCode());
            hashCode = ((hashCode * 397) ^ (Expires.HasValue ? Expires.GetHashCode() : 0));
            hashCode = ((hashCode * 397) ^ Renewed.GetHashCode());
            return hashCode;
        }
    }
}
