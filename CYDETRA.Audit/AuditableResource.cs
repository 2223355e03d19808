namespace CYDETRA.Audit;

/// <summary>
/// What an audit event was done to: its resource type (e.g. "Client"), identifier and name.
/// </summary>
public class AuditableResource
{
    public AuditableResource(string type, string identifier, string name)
    {
        Type = type;
        Identifier = identifier;
        Name = name;
    }

    public string Type { get; }

    public string Identifier { get; }

    public string Name { get; }
}
