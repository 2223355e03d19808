using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;

namespace GalviZa.Manager.BusinessLogic
{
    /// <summary>
    ///     Attribute to mark the build timestamp on assembly level
    /// </summary>
    internal class BuildTimeStampAttribute : Attribute
    {
        /// <summary>
        /// The build timestamp parsed from the attribute argument
        /// </summary>
        public DateTime Stamp;
        /// <summary>
        /// Day first, so "05/03/2024" parses as 5 March; the parse uses the invariant culture so it
        /// does not depend on the machine locale.
        /// </summary>
        private const string expectedDateFormat = "dd/MM/yyyy";

        /// <summary>
        ///     Creation of timestamp from string
        /// </summary>
        /// <param name="timeStamp"> Expects the timestamp being with the format expectedDateFormat (standard UK).</param>
        /// <exception cref="BuildTimeStampException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        public BuildTimeStampAttribute(string timeStamp)
        {
            // A null argument raises ArgumentNullException rather than being wrapped as a format
            // error.
            if(timeStamp == null) 
                throw new ArgumentNullException(nameof(timeStamp));

            // ParseExact throws on any mismatch, for example "2024-03-05" or "5/3/2024", and the
            // catch turns that into BuildTimeStampException without keeping the inner exception.
            try
            {
                Stamp = DateTime.ParseExact(timeStamp, expectedDateFormat, CultureInfo.InvariantCulture);
            }
            catch
            {
                throw new BuildTimeStampException($"{timeStamp} is not in the form of {expectedDateFormat} ");
            }
        }

        /// <summary>
        ///     Reads the Build Date from the Assembly for the given Component type
        /// </summary>
        /// <param name="component"> This can be an non instantiatable type i.e. class/interface </param>
        /// <exception cref="MissingBuildTimeStampException"></exception>
        [SuppressMessage("Blocker Code Smell", "S3885:\"Assembly.Load\" should be used", Justification = "We're using GetAssembly not Load")]
        public static DateTime GetBuildTimeStamp(Type component)
        {
            // Uses the first attribute found on the assembly that declares component, which is not
            // necessarily the executing assembly.
            var result = component.Assembly.GetCustomAttributes<BuildTimeStampAttribute>().FirstOrDefault()?.Stamp;
            
            if (!result.HasValue)
                throw new MissingBuildTimeStampException();
            
            return result.Value;
        }
    }
}
