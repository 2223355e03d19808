/*
 * Turns a "dd/MM/yyyy" string placed on an assembly into a DateTime, and reads it back for any
 * type's assembly. A badly formatted string fails when the attribute is constructed, and an
 * assembly without the attribute fails on lookup.
 */
using System;
using System.Linq;
using System.Reflection;

namespace GalviZa.Manager.UI.Duende
{
    internal class BuildTimeStampAttribute : Attribute
    {
        public DateTime Stamp;
        private const string expectedDateFormat = "dd/MM/yyyy";

        public BuildTimeStampAttribute(string timeStamp)
        {
            if (timeStamp is null)
            {
                throw new ArgumentNullException(nameof(timeStamp));
            }
            try
            {
                // Invariant culture keeps the slash literal, so a dashed string fails, as does a
                // month-first value whose day is above 12.
                this.Stamp = DateTime.ParseExact(timeStamp, expectedDateFormat, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                throw new BuildTimeStampException(timeStamp + " is not in the form of " + expectedDateFormat + " ");
            }
        }

        public static DateTime GetBuildTimeStamp(Type component)
        {
            // Only the first such attribute on the component's assembly is used.
            var buildTimeStampAttribute = component.Assembly.GetCustomAttributes<BuildTimeStampAttribute>().FirstOrDefault();
            if(buildTimeStampAttribute == null)
            {
                throw new MissingBuildTimeStampException();
            }
            return buildTimeStampAttribute.Stamp;
        }
    }
}
