using Cydetra.Enforcer.PolicyModels;
using System;
using System.Globalization;
using System.Xml;

namespace Cydetra.Enforcer.Oasis.Functions
{
    /// <summary>
    /// The string-to-type functions (XACML "type-from-string"). Each throws
    /// PolicyProcessingErrorException for a value that is not of the type.
    /// </summary>
    public static class StringFunctions
    {
        /// <summary>
        /// Invariant culture with NumberStyles.Integer: " -42 " parses, while "1,000" and "1.5" are
        /// rejected. Null input also throws.
        /// </summary>
        public static long ToInteger(string input)
            => long.TryParse(input, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : throw Error(input, PolicyValueType.Integer);

        public static double ToDouble(string input)
            => double.TryParse(input, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : throw Error(input, PolicyValueType.Double);

        /// <summary>
        /// Accepts "true" or "False" in any case, but not "1" or "0".
        /// </summary>
        public static bool ToBoolean(string input)
            => bool.TryParse(input, out var v) ? v : throw Error(input, PolicyValueType.Boolean);

        /// <summary>
        /// With RoundtripKind a trailing "Z" gives Kind Utc, and a value without a zone gives
        /// Unspecified.
        /// </summary>
        public static DateTime ToDateTime(string input)
            => DateTime.TryParse(input, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var v) ? v : throw Error(input, PolicyValueType.DateTime);

        public static Time ToTime(string input)
            => TimeOnly.TryParse(input, CultureInfo.InvariantCulture, out var v) ? new Time(v) : throw Error(input, PolicyValueType.Time);

        public static Date ToDate(string input)
            => DateOnly.TryParse(input, CultureInfo.InvariantCulture, out var v) ? new Date(v) : throw Error(input, PolicyValueType.Date);

        /// <summary>
        /// A duration in its XML form, such as "P1DT2H"
        /// </summary>
        public static TimeSpan ToDuration(string input)
        {
            try
            {
                // Null becomes empty so it fails with FormatException and is reported below,
                // rather than raising ArgumentNullException.
                return XmlConvert.ToTimeSpan(input ?? string.Empty);
            }
            catch (FormatException)
            {
                throw Error(input, PolicyValueType.Duration);
            }
        }

        /// <summary>
        /// NumberStyles.Number allows thousands separators, so "1,000.50" parses as 1000.50.
        /// </summary>
        public static decimal ToMoney(string input)
            => decimal.TryParse(input, NumberStyles.Number, CultureInfo.InvariantCulture, out var v) ? v : throw Error(input, PolicyValueType.Money);

        private static PolicyProcessingErrorException Error(string input, PolicyValueType type)
            => new PolicyProcessingErrorException($"The value '{input}' is not a valid {type}");
    }
}
