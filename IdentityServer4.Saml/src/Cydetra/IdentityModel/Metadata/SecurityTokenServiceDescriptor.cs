/*
 * Extends the web service descriptor with two separate lists of endpoint references, one for
 * security token service endpoints and one for passive requestor endpoints.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Cydetra.IdentityModel.Metadata
{
    public class SecurityTokenServiceDescriptor : WebServiceDescriptor
    {
        public ICollection<EndpointReference> SecurityTokenServiceEndpoints { get; } = new Collection<EndpointReference>();
        public ICollection<EndpointReference> PassiveRequestorEndpoints { get; } = new Collection<EndpointReference>();
    }
}
