using Cydetra.Enforcer.Definitions;
using Cydetra.Enforcer.PIP;
using Cydetra.Enforcer.PolicyModels;

namespace Cydetra.Enforcer.Oasis
{
    /// <summary>
    /// The standard attributes that describe what is asked for: the resource, its type and the action
    /// </summary>
    public static class Attributes
    {
        public static readonly PolicyAttribute Resource = new PolicyAttribute("urn:oasis:names:tc:xacml:1.0:resource:resource-id", PolicyValueType.String, AttributeCategories.Resource);
        public static readonly PolicyAttribute ResourceType = new PolicyAttribute("urn:oasis:names:tc:xacml:1.0:resource:resource-type", PolicyValueType.String, AttributeCategories.Resource);
        public static readonly PolicyAttribute Action = new PolicyAttribute("urn:oasis:names:tc:xacml:1.0:action:action-id", PolicyValueType.String, AttributeCategories.Action);
    }
}
