/*
 * Keyed list of localized entries, indexed by their culture.
 */
using System.Collections.ObjectModel;
using System.Globalization;

namespace Cydetra.IdentityModel.Metadata
{
    public class LocalizedEntryCollection<T> : KeyedCollection<CultureInfo, T>
        where T : LocalizedEntry
    {
        /// <summary>
        /// Adding two entries with equal Language throws ArgumentException.
        /// </summary>
        protected override CultureInfo GetKeyForItem(T item) { return item.Language; }
    }
}
