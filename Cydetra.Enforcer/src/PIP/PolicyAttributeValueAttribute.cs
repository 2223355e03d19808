using Cydetra.Enforcer.PolicyModels;
using System;

namespace Cydetra.Enforcer.PIP
{
    /// <summary>
    /// Declares that a property or parameter holds the value of a policy attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public class PolicyAttributeValueAttribute : Attribute
    {
        public PolicyAttributeValueAttribute(string category, string name)
        {
            Category = category ?? throw new ArgumentNullException(nameof(category));
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public string Category { get; }
        public string Name { get; }
        public PolicyAttributeSensitivity Sensitivity { get; set; } = PolicyAttributeSensitivity.NonSensitive;

        /// <summary>
        /// When the property is filled from advice, advice without this attribute is left out
        /// </summary>
        public bool MustBePresent { get; set; }
    }
}
