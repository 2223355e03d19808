/*
 * Adds two endpoint lists to the web service descriptor; both start empty and have no setters, so
 * callers add to them in place.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Cydetra.IdentityModel.Metadata
{
    public class ApplicationServiceDescriptor : WebServiceDescriptor
    {
        public ICollection<EndpointReference> Endpoints { get; } = new Collection<EndpointReference>();

        public ICollection<EndpointReference> PassiveRequestorEndpoints { get; } = new Collection<EndpointReference>();
    }
}
