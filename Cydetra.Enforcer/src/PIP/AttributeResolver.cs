using Cydetra.Enforcer.PolicyModels;
using Cydetra.Enforcer.Services.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cydetra.Enforcer.PIP
{
    /// <summary>
    /// Asks every source of one evaluation for an attribute and joins their values into one bag.
    /// Cacheable results are kept, so each source is asked once per attribute.
    /// </summary>
    internal class AttributeResolver : IAttributeResolver
    {
        private readonly IReadOnlyList<IAttributeValueProvider> providers;
        private readonly IEnforcerLogger logger;
        private readonly Dictionary<PolicyAttribute, object> cache = new Dictionary<PolicyAttribute, object>();

        public AttributeResolver(IReadOnlyList<IAttributeValueProvider> providers, IEnforcerLogger logger)
        {
            this.providers = providers ?? throw new ArgumentNullException(nameof(providers));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async ValueTask<AttributeValueResult<T>> Resolve<T>(PolicyAttribute attribute, CancellationToken ct)
        {
            if (cache.TryGetValue(attribute, out var cached))
            {
                return (AttributeValueResult<T>)cached;
            }

            var values = new List<T>();
            var cacheable = true;
            var sensitivity = PolicyAttributeSensitivity.NonSensitive;
            foreach (var provider in providers)
            {
                var result = await provider.GetValue<T>(attribute, this, logger, ct);
                values.AddRange(result.Values);
                cacheable &= result.Cacheable;
                // The bag is as sensitive as the most sensitive source that gave a value
                if (result.Values.Count > 0 && result.Sensitivity > sensitivity)
                {
                    sensitivity = result.Sensitivity;
                }
            }

            var joined = new AttributeValueResult<T>(values.AsReadOnly(), cacheable, sensitivity);
            if (cacheable)
            {
                cache[attribute] = joined;
            }
            return joined;
        }
    }
}
