using Cydetra.Enforcer.PIP;
using Cydetra.Enforcer.PolicyModels;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Cydetra.Enforcer.PEP.OutcomeActionHandlers
{
    /// <summary>
    /// Carries out the mask action: each argument names an attribute (category and name) whose value
    /// is hidden in the response. A property that carries a matching
    /// <see cref="PolicyAttributeValueAttribute"/> is set to null.
    /// </summary>
    public class MaskingOutcomeActionHandler : OutcomeActionHandler
    {
        public const string MaskActionName = "urn:cydetra:names:enforcer:1.1:action:mask";

        private readonly List<(string Category, string Name)> masks = new List<(string Category, string Name)>();

        public override bool Handle(PolicyEvaluationAction action)
        {
            if (action.Name != MaskActionName)
            {
                return false;
            }
            masks.AddRange(action.Arguments.Select(a => (a.Attribute.Category, a.Attribute.Name)));
            return true;
        }

        /// <summary>
        /// Masks the object, or each item of a collection
        /// </summary>
        public void ApplyMask(object target)
        {
            if (target == null || masks.Count == 0)
            {
                return;
            }
            if (target is IEnumerable items && target is not string)
            {
                foreach (var item in items)
                {
                    ApplyMask(item);
                }
                return;
            }
            foreach (var property in target.GetType().GetProperties().Where(p => p.CanWrite))
            {
                var declared = property.GetCustomAttribute<PolicyAttributeValueAttribute>();
                if (declared != null && masks.Contains((declared.Category, declared.Name)))
                {
                    property.SetValue(target, null);
                }
            }
        }
    }
}
