/*
 * One metadata entity: an identifier, its role descriptors, organization, contacts and federation
 * ID. The role and contact collections start empty and are get-only, so they are filled in place.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Cydetra.IdentityModel.Metadata
{
    public class EntityDescriptor : MetadataBase
    {
        public EntityDescriptor() { }
        public EntityDescriptor(EntityId entityId) {
            this.EntityId = entityId;
        }
        public EntityId EntityId { get; set; }
        public ICollection<RoleDescriptor> RoleDescriptors { get; } = new Collection<RoleDescriptor>();
        public Organization Organization { get; set; }

        public ICollection<ContactPerson> Contacts { get; } = new Collection<ContactPerson>();

        public string FederationId { get; set; }
    }
}
