using Cydetra.Enforcer.PolicyModels;
using System;
using System.Collections.Generic;

namespace Cydetra.Enforcer.PIP
{
    /// <summary>
    /// The values found for one attribute, whether they may be kept for the rest of the evaluation,
    /// and how sensitive they are
    /// </summary>
    public class AttributeValueResult<T>
    {
        public static AttributeValueResult<T> CacheableEmpty { get; } = new AttributeValueResult<T>(Array.Empty<T>(), true, PolicyAttributeSensitivity.NonSensitive);

        public AttributeValueResult(IReadOnlyCollection<T> values, bool cacheable, PolicyAttributeSensitivity sensitivity)
        {
            Values = values ?? throw new ArgumentNullException(nameof(values));
            Cacheable = cacheable;
            Sensitivity = sensitivity;
        }

        public IReadOnlyCollection<T> Values { get; }
        public bool Cacheable { get; }
        public PolicyAttributeSensitivity Sensitivity { get; }
    }
}
