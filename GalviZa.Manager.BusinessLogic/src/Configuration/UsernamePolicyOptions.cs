namespace GalviZa.Manager.BusinessLogic.Configuration;

/// <summary>
/// Username rules (section "UsernamePolicy").
/// </summary>
public class UsernamePolicyOptions
{
    /// <summary>
    /// When set, every user must have an email address.
    /// </summary>
    public bool RequireEmail { get; set; }
}
