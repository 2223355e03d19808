/*
 * Marks an assembly with a build date in day/month/year form and reads that date back from the
 * assembly of a given type. A malformed stamp raises BuildTimeStampException, and a missing one
 * raises MissingBuildTimeStampException.
 */
using System;


namespace IdentityServer4.Saml
{
    using System.Globalization;
    using System.Linq;

    public class BuildTimeStampAttribute : Attribute
    {
        private const string expectedDateFormat = "dd/MM/yyyy";
        public DateTime Stamp;

        public BuildTimeStampAttribute(string timeStamp)
        {
            if (timeStamp == null)
            {
                throw new ArgumentNullException(nameof(timeStamp));
            }

            try
            {
                // The invariant culture keeps parsing independent of the machine's locale; for
                // example, "05/03/2020" gives 5 March 2020.
                Stamp = DateTime.ParseExact(timeStamp, expectedDateFormat, CultureInfo.InvariantCulture);
            }
            catch
            {
                // Every parse failure is rethrown as this exception, with the offending text in
                // the message.
                throw new BuildTimeStampException($"{timeStamp} is not in the form of {expectedDateFormat} ");
            }
        }

        public static DateTime GetBuildTimeStamp(Type component)
        {
            // Only attributes on the assembly itself are read, and only the first one returned is
            // used.
            var attr = component.Assembly.GetCustomAttributes(typeof(BuildTimeStampAttribute),false).FirstOrDefault() as BuildTimeStampAttribute;

            if (attr == null)
            {
                throw new MissingBuildTimeStampException();
            }

            return attr.Stamp;
        }
    }

    public class MissingBuildTimeStampException : Exception
    {
        public MissingBuildTimeStampException()
            : base($"Build Time Stamp is missing, license validation can not complete")
        {
        }

    }

}
