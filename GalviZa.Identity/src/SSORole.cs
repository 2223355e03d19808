using System;
using System.Collections.Generic;
using Cydetra.CustomIdentity.Interfaces;

namespace GalviZa.Identity;

/// <summary>
/// A role as the stores hand it in and out. A new one has a Guid Id (as GalviZaRole has), which
/// the role store keeps when it creates the role.
/// </summary>
public class SSORole : ISSORole
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public string Name { get; set; }

    public string Description { get; set; }

    public bool NonEditable { get; set; }

    public ICollection<ISSOClaim> Claims { get; set; } = new List<ISSOClaim>();
}
