namespace CYDETRA.Audit;

/// <summary>
/// How a filter value of an <see cref="IAuditQuery"/> is compared with the recorded value.
/// </summary>
public enum Matches
{
    Exactly
}
