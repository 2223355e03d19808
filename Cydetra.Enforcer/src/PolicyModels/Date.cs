using System;
using System.Globalization;

namespace Cydetra.Enforcer.PolicyModels
{
    /// <summary>
    /// A calendar date attribute value (policy type Date)
    /// </summary>
    public readonly record struct Date(DateOnly Value)
    {
        public override string ToString() => Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A time of day attribute value (policy type Time)
    /// </summary>
    public readonly record struct Time(TimeOnly Value)
    {
        public override string ToString() => Value.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
    }
}
