/*
 * Pairs a name with a culture, so a LocalizedEntryCollection can key it by language.
 */
using System.Globalization;

namespace Cydetra.IdentityModel.Metadata
{
    public class LocalizedName : LocalizedEntry
    {
        public LocalizedName() { }

        public LocalizedName(string name, CultureInfo language) : base(language) { Name = name; }

        public string Name { get; set; }
    }
}
