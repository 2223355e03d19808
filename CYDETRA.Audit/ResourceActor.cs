namespace CYDETRA.Audit;

/// <summary>
/// Who did what an audit event records: a user or a machine (a client).
/// </summary>
public class ResourceActor
{
    public ResourceActor(string type, string identifier, string displayName)
    {
        Type = type;
        Identifier = identifier;
        DisplayName = displayName;
    }

    public string Type { get; }

    public string Identifier { get; }

    public string DisplayName { get; }
}
