/*
 * Attribute that turns a day/month/year text into a DateTime when its constructor runs, and raises
 * a domain exception on malformed input.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Logic.Licensing
{
    public class BuildTimeStampAttribute : Attribute
    {
        public DateTime Stamp;

        public BuildTimeStampAttribute(string timeStamp)
        {
            // Checked before the try block, so null raises ArgumentNullException instead of the
            // domain exception.
            if (timeStamp == null)
            {
                throw new ArgumentNullException(nameof(timeStamp));
            }

            try
            {
                // The exact format with invariant culture needs two-digit day and month fields,
                // whatever the machine's locale.
                Stamp = DateTime.ParseExact(timeStamp, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                // Any parse failure is replaced by this exception, which drops the underlying
                // error details.
                throw new GalviZa.Manager.BusinessLogic.Entities.Exceptions.InvalidBuildTimeStampException();
            }
        }
    }
}
