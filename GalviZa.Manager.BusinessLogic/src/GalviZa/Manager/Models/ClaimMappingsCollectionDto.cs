/*
 * A string-to-string dictionary type for claim mappings; the second constructor copies the given
 * entries into a new instance.
 */
using System.Collections.Generic;

namespace GalviZa.Manager.Models
{
    public class ClaimMappingsCollectionDto : Dictionary<string, string>
    {
        public ClaimMappingsCollectionDto()
        {
        }

        public ClaimMappingsCollectionDto(IDictionary<string, string> dictionary)
            : base(dictionary)
        {
        }
    }
}
