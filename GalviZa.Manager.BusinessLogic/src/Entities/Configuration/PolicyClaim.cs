namespace GalviZa.Manager.BusinessLogic.Entities.Configuration;

/// <summary>
/// A claim (type and value) that the access policy names.
/// </summary>
public class PolicyClaim
{
    public string Type { get; set; }

    public string Value { get; set; }
}
