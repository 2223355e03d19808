/*
 * One configured access policy entry: a permission paired with a type and a value.
 */
using GalviZa.Manager.BusinessLogic.Entities.Configuration;

namespace GalviZa.Manager.BusinessLogic.Configuration;

public class AccessPolicyOption
{
    public Permission Permission { get; set; }

    public string Type { get; set; }

    public string Value { get; set; }
}
