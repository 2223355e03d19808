/*
 * User entity implementing ISSOUser with identity, lockout, block and delete flags, names, and
 * collections of claims, external logins and tokens that the parameterless constructor creates
 * empty.
 */
using Microsoft.AspNetCore.Identity;
using Cydetra.CustomIdentity.Interfaces;

namespace GalviZa.Manager.BusinessLogic.Entities.Identity;

using System;
using System.Collections.Generic;

public class SSOUser : ISSOUser
{

    /// <summary>
    /// Chains to the parameterless constructor first, so the three collections exist before the
    /// user name is set.
    /// </summary>
    public SSOUser(string userName) : this()
    {
        this.UserName = userName;
    }

    public SSOUser()
    {
        Claims = new List<ISSOClaim>();
        Logins = new List<IdentityUserLogin<string>>();
        Tokens = new List<IdentityUserToken<string>>();
    }

    public string Id { get; set; }

    public string UserName { get; set; }

    public string Email { get; set; }

    public string SecurityStamp { get; set; }

    public string ConcurrencyStamp { get; set; }

    public bool TwoFactorEnabled { get; set; }

    public DateTimeOffset? LockoutEnd { get; set; }

    public string FirstName { get; set; }
    public string LastName { get; set; }
    /// <summary>
    /// Get-only, so callers can add to or remove from the list but never replace it.
    /// </summary>
    public ICollection<ISSOClaim> Claims { get; }

    public bool LockoutEnabled { get; set; }

    public virtual bool IsBlocked { get; set; }

    #region Implementation of ISSOUser

    public virtual bool IsDeleted { get; set; }
    #endregion

    #region Implementation of ISSOUser

    public ICollection<IdentityUserLogin<string>> Logins { get; }
    public ICollection<IdentityUserToken<string>> Tokens { get; }

    #endregion
}
