/*
 * Extends the role descriptor with single sign-on metadata: indexed artifact resolution endpoints,
 * single logout endpoints and supported name identifier formats, all created empty with the
 * descriptor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Cydetra.IdentityModel.Metadata
{
    public class SingleSignOnDescriptor : RoleDescriptor
    {
        public IndexedCollectionWithDefault<IndexedEndpoint> ArtifactResolutionServices { get; } = new IndexedCollectionWithDefault<IndexedEndpoint>();
        public ICollection<ProtocolEndpoint> SingleLogoutServices { get; } = new Collection<ProtocolEndpoint>();
        public ICollection<Uri> NameIdentifierFormats { get; } = new Collection<Uri>();
    }
}
