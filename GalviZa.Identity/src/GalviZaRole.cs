using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Identity;

/// <summary>
///     The IApplicationUserRole class.
/// </summary>
/// <seealso cref="Microsoft.AspNetCore.Identity.IdentityRole{TKey}" />
public class GalviZaRole : IdentityRole<string>
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="GalviZaRole" /> class.
    /// </summary>
    public GalviZaRole()
    {
        // this will cause all role entries to have a Guid Id.
        Id = Guid.NewGuid().ToString();
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="GalviZaRole" /> class.
    /// </summary>
    /// <param name="name">The name.</param>
    public GalviZaRole(string name)
        : this()
    {
        // Chaining to this() runs first, so a role built with a name still gets a fresh Guid Id.
        Name = name;
    }

    /// <summary>
    ///     Users that are a part of a role.
    /// </summary>
    /// <value>
    ///     The users.
    /// </value>
    public ICollection<GalviZaUserRole> Users { get; } = new List<GalviZaUserRole>();

    /// <summary>
    ///     Role claims for a role.
    /// </summary>
    /// <value>
    ///     The claims.
    /// </value>
    public ICollection<IdentityRoleClaim<string>> Claims { get; } = new List<IdentityRoleClaim<string>>();

    /// <summary>
    ///     Gets or sets the description.
    /// </summary>
    /// <value>
    ///     The description.
    /// </value>
    public string Description { get; set; }

    /// <summary>
    ///     Gets or sets if this role can be edited by an administrator.
    /// </summary>
    public bool Reserved { get; set; }
}
