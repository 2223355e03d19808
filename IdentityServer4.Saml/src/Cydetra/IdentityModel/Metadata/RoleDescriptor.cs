/*
 * Base for metadata role descriptors, holding an id, an optional expiry, keys, an organization,
 * supported protocols, an error URL and contacts; each collection exists from construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Cydetra.IdentityModel.Metadata
{
    public abstract class RoleDescriptor
    {
        protected RoleDescriptor(): this(new Collection<Uri>()) { }

        public string Id { get; set; }
        public DateTime? ValidUntil { get; set; }
        public ICollection<KeyDescriptor> Keys { get; } = new Collection<KeyDescriptor>();
        public Organization Organization { get; set; }
        public ICollection<Uri> ProtocolsSupported { get; } = new Collection<Uri>();
        public Uri ErrorUrl { get; set; }
        public ICollection<ContactPerson> Contacts { get; } = new Collection<ContactPerson>();

        /// <summary>
        /// The given collection replaces the one from the initializer, so changes made through the
        /// caller's reference also show up in ProtocolsSupported.
        /// </summary>
        protected RoleDescriptor(ICollection<Uri> protocolsSupported)
        {
            ProtocolsSupported = protocolsSupported;
        }

    }
}
