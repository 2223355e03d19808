/*
 * Describes a protocol endpoint as binding and location URIs plus an optional response location;
 * the parameterless constructor leaves all three null.
 */
using System;

namespace Cydetra.IdentityModel.Metadata
{
    public class ProtocolEndpoint
    {
        public ProtocolEndpoint () { }
        public ProtocolEndpoint(Uri binding, Uri location)
        {
            Binding = binding;
            Location = location;
        }

        public Uri Binding { get; set; }
        public Uri Location { get; set; }
        public Uri ResponseLocation { get; set; }
    }
}
