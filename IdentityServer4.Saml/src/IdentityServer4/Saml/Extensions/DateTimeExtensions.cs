using System;
using System.Xml;

namespace IdentityServer4.Saml.Extensions
{
    public static class DateTimeExtensions
    {
        // SAML2P says that xs:dateTime should already be UTC but allows offsets
        // This implementation converts all dateTimes to UTC and drops fractions of a second

        public static string ToSaml2DateTimeString(this DateTime dateTime)
        {
            // 10:15:30.750 becomes 10:15:30. Utc mode converts Local values before formatting.
            return XmlConvert.ToString(dateTime.AddTicks(-(dateTime.Ticks % TimeSpan.TicksPerSecond)), XmlDateTimeSerializationMode.Utc);
        }
    }
}
