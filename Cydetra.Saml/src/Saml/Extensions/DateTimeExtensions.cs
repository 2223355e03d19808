using System.Xml;

namespace Cydetra.Saml.Extensions;

public static class DateTimeExtensions
{
    /// <summary>
    /// SAML xs:dateTime in UTC, with fractions of a second dropped.
    /// </summary>
    public static string ToSaml2DateTimeString(this DateTime dateTime) =>
        XmlConvert.ToString(dateTime.AddTicks(-(dateTime.Ticks % TimeSpan.TicksPerSecond)), XmlDateTimeSerializationMode.Utc);
}
