using System.Collections.Generic;
using Cydetra.CustomIdentity.Interfaces;

namespace GalviZa.Identity;

/// <summary>
/// A role as the stores hand it in and out.
/// </summary>
public class SSORole : ISSORole
{
    public string Id { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public bool NonEditable { get; set; }

    public ICollection<ISSOClaim> Claims { get; set; } = new List<ISSOClaim>();
}
