using Cydetra.Enforcer.PolicyModels;
using System;

namespace Cydetra.Enforcer.PIP
{
    /// <summary>
    /// Names an attribute of a policy: its category, its name and the type of its values. Two
    /// instances with the same three parts are equal.
    /// </summary>
    public sealed record PolicyAttribute
    {
        public PolicyAttribute(string name, PolicyValueType type, string category)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Type = type;
            Category = category ?? throw new ArgumentNullException(nameof(category));
        }

        public string Name { get; }
        public PolicyValueType Type { get; }
        public string Category { get; }

        public override string ToString() => $"{Category}:{Name} ({Type})";
    }
}
