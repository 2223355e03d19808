using Cydetra.Enforcer.PolicyModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cydetra.Enforcer.PIP
{
    /// <summary>
    /// Maps .NET types to the policy value types. A collection maps to the type of its items.
    /// </summary>
    public static class PolicyTypeExtensions
    {
        private static readonly Dictionary<Type, PolicyValueType> policyTypes = new Dictionary<Type, PolicyValueType>
        {
            { typeof(string), PolicyValueType.String },
            { typeof(long), PolicyValueType.Integer },
            { typeof(int), PolicyValueType.Integer },
            { typeof(uint), PolicyValueType.Integer },
            { typeof(short), PolicyValueType.Integer },
            { typeof(ushort), PolicyValueType.Integer },
            { typeof(byte), PolicyValueType.Integer },
            { typeof(sbyte), PolicyValueType.Integer },
            { typeof(double), PolicyValueType.Double },
            { typeof(bool), PolicyValueType.Boolean },
            { typeof(DateTime), PolicyValueType.DateTime },
            { typeof(Time), PolicyValueType.Time },
            { typeof(Date), PolicyValueType.Date },
            { typeof(TimeSpan), PolicyValueType.Duration },
            { typeof(decimal), PolicyValueType.Money }
        };

        public static bool TryGetPolicyAttributeType(this Type type, out PolicyValueType policyValueType)
        {
            if (type.IsArray || type.IsEnumerableGenericType())
            {
                type = type.GetUnderlyingType();
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            return policyTypes.TryGetValue(type, out policyValueType);
        }

        /// <summary>
        /// True for a generic collection such as List&lt;int&gt;; string is not a collection here
        /// </summary>
        public static bool IsEnumerableGenericType(this Type type)
        {
            return type != typeof(string) && FindEnumerableInterface(type) != null;
        }

        /// <summary>
        /// The item type of an array or generic collection
        /// </summary>
        public static Type GetUnderlyingType(this Type type)
        {
            return type.IsArray ? type.GetElementType() : FindEnumerableInterface(type)?.GetGenericArguments()[0] ?? type;
        }

        private static Type FindEnumerableInterface(Type type)
        {
            return type.GetInterfaces().Append(type)
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
        }
    }
}
