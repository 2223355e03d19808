/*
 * Records a build date on an assembly as an attribute and reads it back. The constructor parses
 * dd/MM/yyyy text with the invariant culture. GetBuildTimeStamp returns the first such attribute
 * found on a type's assembly.
 */
using System;
using System.Linq;
using System.Reflection;

namespace cydetra.tools.licensevalidator
{
    public class BuildTimeStampAttribute : System.Attribute
    {
        private const string expectedDateFormat = "dd/MM/yyyy";

        public DateTime Stamp;

        public BuildTimeStampAttribute(string timeStamp)
        {
            if(timeStamp == null) throw new ArgumentNullException(nameof(timeStamp));
            
            try
            {
                this.Stamp = DateTime.ParseExact(timeStamp, expectedDateFormat, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                // Any parse failure becomes this exception, including a real date written in
                // another layout, and the original exception is dropped.
                throw new BuildTimeStampException(timeStamp + " is not in the form of " + expectedDateFormat + " ");
            }
        }

        public static DateTime GetBuildTimeStamp(Type component)
        {
            var attr = component.Assembly.GetCustomAttributes<BuildTimeStampAttribute>().FirstOrDefault();
            // Stamp is a non-nullable DateTime, so this is null only when the assembly has no
            // attribute.
            if (attr?.Stamp == null)
            {
                throw new MissingBuildTimeStampException();
            }
            return attr.Stamp;
        }
    }
}
