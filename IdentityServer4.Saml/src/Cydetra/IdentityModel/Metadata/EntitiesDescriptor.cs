/*
 * Groups entity descriptors and nested groups under an optional name; both child collections start
 * empty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Cydetra.IdentityModel.Metadata
{
    public class EntitiesDescriptor : MetadataBase
    {
        public EntitiesDescriptor() { }
        /// <summary>
        /// Assigning the get-only property here replaces the default empty collection with the
        /// caller's own collection, so later additions go into the collection the caller passed in;
        /// the constructor below does the same for groups.
        /// </summary>
        public EntitiesDescriptor(ICollection<EntityDescriptor> entityList) {
            this.ChildEntities = entityList;
        }
        public EntitiesDescriptor(ICollection<EntitiesDescriptor> entityGroupList) {
            this.ChildEntityGroups = entityGroupList;
        }


        public string Name { get; set; }
        public ICollection<EntityDescriptor> ChildEntities { get; } = new Collection<EntityDescriptor>();

        public ICollection<EntitiesDescriptor> ChildEntityGroups { get; } = new Collection<EntitiesDescriptor>();
    }
}
