using Cydetra.Enforcer.PIP;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cydetra.Enforcer.PolicyModels
{
    /// <summary>
    /// An obligation or advice returned with a decision: a name and the attribute values assigned to it
    /// </summary>
    public class PolicyEvaluationAction
    {
        public PolicyEvaluationAction(string name, IEnumerable<AttributeValuesItem> arguments)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Arguments = (arguments ?? Enumerable.Empty<AttributeValuesItem>()).ToList().AsReadOnly();
        }

        public string Name { get; }

        public IReadOnlyList<AttributeValuesItem> Arguments { get; }
    }
}
