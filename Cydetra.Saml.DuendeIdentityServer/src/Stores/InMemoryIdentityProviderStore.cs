using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Stores;

namespace Cydetra.Saml.DuendeIdentityServer.Stores
{
    /// <summary>
    /// Kept for hosts that still register this store; it only reads the sequence given to the
    /// constructor and never adds or removes providers.
    /// </summary>
    [Obsolete("Use Duende.IdentityServer.Hosting.DynamicProviders.InMemoryIdentityProviderStore instead")]
    public class InMemoryIdentityProviderStore : IIdentityProviderStore
    {
        /// <summary>
        /// IdentityProviders
        /// </summary>
        private readonly IEnumerable<IdentityProvider> providers;

        /// <summary>
        /// Initializes a new instance of the <see cref="InMemoryIdentityProviderStore"/> class.
        /// </summary>
        /// <param name="providers">The providers.</param>
        public InMemoryIdentityProviderStore(IEnumerable<IdentityProvider> providers)
        {
            // The sequence is kept as given, not copied, so a lazy sequence is enumerated again on
            // every lookup.
            this.providers = providers ?? throw new ArgumentNullException(nameof(providers));
        }

        /// <summary>
        /// Gets all names async.
        /// </summary>
        /// <returns>
        /// An Enumeration of IdentityProviderNames
        /// </returns>
        public Task<IEnumerable<IdentityProviderName>> GetAllSchemeNamesAsync()
        {
            // Disabled providers are listed too, with Enabled carried over, so callers must filter
            // on it themselves.
            return Task.FromResult(providers.Select(x => new IdentityProviderName
            {
                DisplayName = x.DisplayName,
                Enabled=x.Enabled,
                Scheme = x.Scheme
            }));
        }

        /// <summary>
        /// Gets a By Identity Provider scheme.
        /// </summary>
        /// <param name="scheme">The scheme.</param>
        /// <returns></returns>
        public Task<IdentityProvider> GetBySchemeAsync(string scheme)
        {
            if (string.IsNullOrWhiteSpace(scheme))
            {
                // A blank scheme is treated as "not found" rather than as an error.
                return Task.FromResult<IdentityProvider>(null);
            }

            // Scheme match is exact and case-sensitive; with duplicate schemes the first provider
            // in sequence order wins.
            return Task.FromResult(providers.FirstOrDefault(x => x.Scheme == scheme));
        }
    }
}
