using Cydetra.Enforcer.PolicyModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cydetra.Enforcer.PIP
{
    /// <summary>
    /// An attribute together with all its values
    /// </summary>
    public class AttributeValuesItem
    {
        public AttributeValuesItem(PolicyAttribute attribute, IEnumerable<object> values, PolicyAttributeSensitivity sensitivity)
        {
            Attribute = attribute ?? throw new ArgumentNullException(nameof(attribute));
            // Null values become an empty list. The values are copied, so later changes to the
            // argument do not reach this item.
            Values = (values ?? Enumerable.Empty<object>()).ToList().AsReadOnly();
            Sensitivity = sensitivity;
        }

        public PolicyAttribute Attribute { get; }
        public IReadOnlyList<object> Values { get; }
        public PolicyAttributeSensitivity Sensitivity { get; }
    }
}
