using Cydetra.Enforcer.PolicyModels;
using Cydetra.Enforcer.Services.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cydetra.Enforcer.PIP
{
    /// <summary>
    /// Holds attribute values that the application sets in code during the request
    /// </summary>
    public class DynamicAttributeValueProvider : AttributeValueProvider, IDynamicAttributeValueProvider
    {
        private readonly Dictionary<PolicyAttribute, AttributeValuesItem> values = new Dictionary<PolicyAttribute, AttributeValuesItem>();

        protected override IEnumerable<string> SupportedCategories => values.Keys.Select(k => k.Category).Distinct();

        /// <summary>
        /// Sets the values of an attribute, replacing any set before
        /// </summary>
        public void SetValues(PolicyAttribute attribute, IEnumerable<object> attributeValues, PolicyAttributeSensitivity sensitivity)
        {
            if (attribute == null)
            {
                throw new ArgumentNullException(nameof(attribute));
            }
            values[attribute] = new AttributeValuesItem(attribute, attributeValues, sensitivity);
        }

        protected override ValueTask<AttributeValueResult<T>> GetSupportedValue<T>(PolicyAttribute attribute, IAttributeResolver attributeResolver, IEnforcerLogger evaluationLogger, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            // Not cacheable: the application may set other values later in the request
            if (values.TryGetValue(attribute, out var item))
            {
                return new ValueTask<AttributeValueResult<T>>(new AttributeValueResult<T>(item.Values.Cast<T>().ToArray(), false, item.Sensitivity));
            }
            return new ValueTask<AttributeValueResult<T>>(new AttributeValueResult<T>(Array.Empty<T>(), false, PolicyAttributeSensitivity.NonSensitive));
        }
    }
}
