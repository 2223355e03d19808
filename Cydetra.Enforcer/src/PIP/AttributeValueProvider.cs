using Cydetra.Enforcer.Services.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cydetra.Enforcer.PIP
{
    /// <summary>
    /// Base of a source that holds attributes of some categories only: it is asked for an
    /// attribute only when the attribute's category is one of them.
    /// </summary>
    public abstract class AttributeValueProvider : IAttributeValueProvider
    {
        protected abstract IEnumerable<string> SupportedCategories { get; }

        protected abstract ValueTask<AttributeValueResult<T>> GetSupportedValue<T>(PolicyAttribute attribute, IAttributeResolver attributeResolver, IEnforcerLogger evaluationLogger, CancellationToken ct);

        public ValueTask<AttributeValueResult<T>> GetValue<T>(PolicyAttribute attribute, IAttributeResolver attributeResolver, IEnforcerLogger evaluationLogger, CancellationToken ct)
        {
            if (attribute == null)
            {
                throw new ArgumentNullException(nameof(attribute));
            }
            if (!SupportedCategories.Contains(attribute.Category))
            {
                return new ValueTask<AttributeValueResult<T>>(AttributeValueResult<T>.CacheableEmpty);
            }
            return GetSupportedValue<T>(attribute, attributeResolver, evaluationLogger, ct);
        }
    }
}
