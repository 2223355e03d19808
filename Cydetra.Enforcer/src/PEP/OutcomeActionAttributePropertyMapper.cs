using Cydetra.Enforcer.PIP;
using Cydetra.Enforcer.PolicyModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Cydetra.Enforcer.PEP
{
    /// <summary>
    /// Fills the properties of <typeparamref name="T"/> that carry a <see cref="PolicyAttributeValueAttribute"/>
    /// from the arguments of an obligation or advice with the same category and name.
    /// </summary>
    public class OutcomeActionAttributePropertyMapper<T> where T : new()
    {
        /// <summary>
        /// Built once per T. Only public writable properties with the attribute take part, so a
        /// get-only property is ignored.
        /// </summary>
        private static readonly (PropertyInfo Property, PolicyAttributeValueAttribute Declared)[] mappedProperties =
            typeof(T).GetProperties()
                .Select(p => (Property: p, Declared: p.GetCustomAttribute<PolicyAttributeValueAttribute>()))
                .Where(p => p.Declared != null && p.Property.CanWrite)
                .ToArray();

        /// <summary>
        /// False when an argument for a property marked MustBePresent is missing or has no value
        /// </summary>
        public bool AreRequiredAttributesPresent(IEnumerable<AttributeValuesItem> arguments, out IEnumerable<PolicyAttribute> missingAttributes)
        {
            // An argument that is present but holds zero values counts as missing. The reported
            // type falls back to String when the property type has no policy type.
            missingAttributes = mappedProperties
                .Where(p => p.Declared.MustBePresent && !(Find(arguments, p.Declared)?.Values.Count > 0))
                .Select(p => new PolicyAttribute(p.Declared.Name, p.Property.PropertyType.TryGetPolicyAttributeType(out var type) ? type : PolicyValueType.String, p.Declared.Category))
                .ToList();
            return !missingAttributes.Any();
        }

        public T CreateAttributeMappedObject(IEnumerable<AttributeValuesItem> arguments)
        {
            var mapped = new T();
            foreach (var (property, declared) in mappedProperties)
            {
                var argument = Find(arguments, declared);
                // Properties without a matching argument keep the value new T() gave them.
                if (argument == null || argument.Values.Count == 0)
                {
                    continue;
                }
                var propertyType = property.PropertyType;
                // An array property takes every value. Any other property takes only the first,
                // and the rest are dropped.
                if (propertyType.IsArray)
                {
                    var itemType = propertyType.GetElementType();
                    var array = Array.CreateInstance(itemType, argument.Values.Count);
                    for (var i = 0; i < argument.Values.Count; i++)
                    {
                        array.SetValue(ConvertTo(argument.Values[i], itemType), i);
                    }
                    property.SetValue(mapped, array);
                }
                else
                {
                    property.SetValue(mapped, ConvertTo(argument.Values[0], propertyType));
                }
            }
            return mapped;
        }

        private static AttributeValuesItem Find(IEnumerable<AttributeValuesItem> arguments, PolicyAttributeValueAttribute declared)
        {
            // The first argument with that category and name wins, and later duplicates are
            // ignored.
            return arguments?.FirstOrDefault(a => a.Attribute.Category == declared.Category && a.Attribute.Name == declared.Name);
        }

        private static object ConvertTo(object value, Type type)
        {
            // An int? property converts as int, so "5" becomes 5. A null value stays null.
            type = Nullable.GetUnderlyingType(type) ?? type;
            // Values already of the target type pass through unchanged. Others convert with
            // invariant culture, so "1.5" gives 1.5 whatever the server culture.
            return value == null || type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
