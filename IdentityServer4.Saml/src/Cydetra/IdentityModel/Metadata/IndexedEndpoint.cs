/*
 * A protocol endpoint with an index and a nullable IsDefault flag, so it can sit in an
 * IndexedCollectionWithDefault.
 */
using System;

namespace Cydetra.IdentityModel.Metadata
{
    public class IndexedEndpoint : ProtocolEndpoint, IIndexedEntryWithDefault
    {
        public IndexedEndpoint() { }

        public IndexedEndpoint(int index, Uri binding, Uri location) : base(binding, location)
        {
            Index = index;
        }

        public int Index { get; set; }
        
        public bool? IsDefault { get; set; }
    }
}
