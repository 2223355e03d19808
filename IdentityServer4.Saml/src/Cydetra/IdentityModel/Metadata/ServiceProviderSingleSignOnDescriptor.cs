/*
 * Adds to single sign-on metadata the service provider's request and assertion signing flags and
 * an indexed collection of assertion consumer endpoints.
 */
namespace Cydetra.IdentityModel.Metadata
{
    public class ServiceProviderSingleSignOnDescriptor : SingleSignOnDescriptor
    {
        public bool AuthenticationRequestsSigned { get; set; }
        public bool WantAssertionsSigned { get; set; }
        public IndexedCollectionWithDefault<IndexedEndpoint> AssertionConsumerServices { get; private set; } = new IndexedCollectionWithDefault<IndexedEndpoint>();
    }
}
