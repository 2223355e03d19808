// Stand-in for the identity server's EF store options (Duende IdentityServer, and IdentityServer4 4.x where built with IS4).
#if IS4
namespace IdentityServer4.EntityFramework.Options
#else
namespace Duende.IdentityServer.EntityFramework.Options
#endif
{
    /// <summary>Options of the configuration store: the schema its tables go under.</summary>
    public class ConfigurationStoreOptions
    {
        public string DefaultSchema { get; set; }
    }

    /// <summary>Options of the operational store: the schema its tables go under.</summary>
    public class OperationalStoreOptions
    {
        public string DefaultSchema { get; set; }
    }
}
