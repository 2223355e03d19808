/*
 * Pairs a Uri with a culture, so a LocalizedEntryCollection can key it by language.
 */
using System;
using System.Globalization;

namespace Cydetra.IdentityModel.Metadata
{
    public class LocalizedUri : LocalizedEntry
    {
        public LocalizedUri() { }

        public LocalizedUri(Uri uri, CultureInfo language) : base(language) { Uri = uri; }

        public Uri Uri { get; set; }
    }
}
