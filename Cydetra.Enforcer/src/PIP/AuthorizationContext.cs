using Cydetra.Enforcer.Definitions;
using Cydetra.Enforcer.PolicyModels;
using Cydetra.Enforcer.Services.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Cydetra.Enforcer.PIP
{
    /// <summary>
    /// The attributes of one request: the resource type, the action and the resource, and the value of
    /// every property of <typeparamref name="T"/> that carries a <see cref="PolicyAttributeValueAttribute"/>.
    /// </summary>
    public abstract class AuthorizationContext<T> : AttributeValueProvider where T : AuthorizationContext<T>
    {
        /// <summary>
        /// Built once per closed T, from public properties only. If a declared property's type has
        /// no policy type, PolicyTypeOf throws here. The first use of the type then fails with
        /// TypeInitializationException.
        /// </summary>
        private static readonly (PropertyInfo Property, PolicyAttributeValueAttribute Declared, PolicyAttribute Attribute)[] attributedProperties =
            typeof(T).GetProperties()
                .Select(p => (Property: p, Declared: p.GetCustomAttribute<PolicyAttributeValueAttribute>()))
                .Where(p => p.Declared != null)
                .Select(p => (p.Property, p.Declared, new PolicyAttribute(p.Declared.Name, PolicyTypeOf(p.Property), p.Declared.Category)))
                .ToArray();

        protected AuthorizationContext(string resourceType, string action, string resource = null)
        {
            ResourceType = resourceType;
            Action = action;
            Resource = resource;
        }

        public string ResourceType { get; }
        public string Action { get; }
        public string Resource { get; }

        /// <summary>
        /// The Resource and Action categories are always supported, whatever properties T declares.
        /// </summary>
        protected override IEnumerable<string> SupportedCategories =>
            new[] { AttributeCategories.Resource, AttributeCategories.Action }
                .Concat(attributedProperties.Select(p => p.Attribute.Category))
                .Distinct();

        protected override ValueTask<AttributeValueResult<TValue>> GetSupportedValue<TValue>(PolicyAttribute attribute, IAttributeResolver attributeResolver, IEnforcerLogger evaluationLogger, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            var sensitivity = PolicyAttributeSensitivity.NonSensitive;
            object value = null;
            // The three built-in attributes are matched first, by record equality. A property
            // declared with the same category, name and type as one of them is never read.
            if (attribute == Oasis.Attributes.ResourceType)
            {
                value = ResourceType;
            }
            else if (attribute == Oasis.Attributes.Action)
            {
                value = Action;
            }
            else if (attribute == Oasis.Attributes.Resource)
            {
                value = Resource;
            }
            else
            {
                var property = attributedProperties.FirstOrDefault(p => p.Attribute == attribute);
                // When no property matches, the tuple is default and its Property is null. The
                // result is then empty and NonSensitive.
                if (property.Property != null)
                {
                    value = property.Property.GetValue(this);
                    sensitivity = property.Declared.Sensitivity;
                }
            }

            // A null value is no value; a collection gives one value per item
            var values = value == null ? Array.Empty<TValue>()
                : value is IEnumerable items && value is not string ? items.Cast<TValue>().ToArray()
                : new[] { (TValue)value };
            // Always cacheable, so each attribute is read from this object once per resolver.
            // Example: a List<int> property holding 1 and 2 gives two values, and a string gives
            // one.
            return new ValueTask<AttributeValueResult<TValue>>(new AttributeValueResult<TValue>(values, true, sensitivity));
        }

        private static PolicyValueType PolicyTypeOf(PropertyInfo property)
        {
            if (!property.PropertyType.TryGetPolicyAttributeType(out var type))
            {
                throw new ArgumentException($"Property {property.Name} of type {property.PropertyType} is not valid for a policy attribute");
            }
            return type;
        }
    }
}
