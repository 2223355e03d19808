/*
 * An integer-keyed sorted list that can pick a default entry.
 */
using System.Collections.Generic;

namespace Cydetra.IdentityModel.Metadata
{
    public class IndexedCollectionWithDefault<T> : SortedList<int, T> where T : class, IIndexedEntryWithDefault
    {
        /// <summary>
        /// Walks entries in key order. The first entry with IsDefault true wins; otherwise the last
        /// one with IsDefault null; otherwise the lowest-key entry. An empty list gives null. For
        /// example, with keys 1 (false), 2 (null) and 3 (null), it returns key 3.
        /// </summary>
        public T Default
        {
            get
            {
                var defaultEntry = (T)null;

                foreach (T value in this.Values)
                {
                    if (value.IsDefault == true)
                    {
                        return value;
                    }

                    if (value.IsDefault == null)
                    {
                        defaultEntry = value;
                    }
                }

                return defaultEntry ?? (this.Count > 0 ? this.Values[0] : default(T));
            }
        }
    }
}
