namespace GalviZa.Manager.Models.Audit;

/// <summary>
/// The actor that performed an audited action.
/// </summary>
public class AuditedSubject
{
    public string Type { get; set; } = null!;
    public string Identifier { get; set; } = null!;
    
    /// <summary>
    /// If the type is user then this property MUST be the account loginid.
    /// If the type is client this property is likely to be the client name, however, it
    /// may represent the clientid if the audit is to identify an authentication failure.
    /// </summary>
    public string? Name { get; set; }
}
