namespace Cydetra.CustomIdentity.Models;

/// <summary>
/// A role search: the name to match, the order and the fields to fill.
/// </summary>
public class RoleSearchFilter
{
    public RoleSearchFilter(string name, IList<RoleOrderBy> ordering, IList<RoleFields> fields)
    {
        Name = name;
        Ordering = ordering;
        Fields = fields;
    }

    public string Name { get; }

    public IList<RoleOrderBy> Ordering { get; }

    public IList<RoleFields> Fields { get; }
}
