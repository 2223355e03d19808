/*
 * Base type for metadata values tagged with a culture, which LocalizedEntryCollection uses as the
 * lookup key.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;


namespace Cydetra.IdentityModel.Metadata
{
    public abstract class LocalizedEntry
    {
        protected LocalizedEntry() { }
        
        protected LocalizedEntry(CultureInfo language) { Language = language; }
        
        public CultureInfo Language { get; set; }
    }
}
