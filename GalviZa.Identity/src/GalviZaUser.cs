using System.Collections.Generic;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Identity;

/// <inheritdoc />
public class GalviZaUser : IdentityUser
{
    /// <inheritdoc />
    public GalviZaUser(string username) : base(username)
    {
    }

    /// <inheritdoc />
    public GalviZaUser()
    {
    }

    /// <summary>
    ///     Gets or sets the first name.
    /// </summary>
    public string FirstName { get; set; }

    /// <summary>
    ///     Gets or sets the normalized first name.
    /// </summary>
    public string NormalizedFirstName { get; set; }

    /// <summary>
    ///     Gets or sets the last name.
    /// </summary>
    public string LastName { get; set; }

    /// <summary>
    ///     Gets or sets the normalized last name.
    /// </summary>
    public string NormalizedLastName { get; set; }

    /// <summary>
    ///     Gets or sets if this user is blocked.
    /// </summary>
    public bool IsBlocked { get; set; }

    /// <summary>
    ///     Gets or sets if this user is deleted (inactive) from the system.
    /// </summary>
    public bool IsDeleted { get; set; }

    /// <summary>
    ///     Gets the identity user roles.
    /// </summary>
    public ICollection<GalviZaUserRole> Roles { get; } = new List<GalviZaUserRole>();

    /// <summary>
    ///     Gets the identity user claims.
    /// </summary>
    public ICollection<GalviZaClaim> Claims { get; } = new List<GalviZaClaim>();

    /// <summary>
    ///     Gets the identity user logins
    /// </summary>
    public ICollection<IdentityUserLogin<string>> Logins { get; } = new List<IdentityUserLogin<string>>();

    /// <summary>
    ///     Gets the tokens.
    /// </summary>
    public ICollection<IdentityUserToken<string>> Tokens { get; } = new List<IdentityUserToken<string>>();
}
