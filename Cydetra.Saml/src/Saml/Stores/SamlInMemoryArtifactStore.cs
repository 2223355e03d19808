using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Stores
{
    /// <summary>
    /// An in memory implementation of <see cref="ISamlArtifactStore"/> that stores the artifact data in memory.
    /// </summary>
    public class SamlInMemoryArtifactStore : ISamlArtifactStore
    {
        /// <summary>
        /// Keyed by the artifact string. Nothing here ever removes an entry except Remove, so
        /// entries last as long as the process unless they are removed explicitly.
        /// </summary>
        private readonly ConcurrentDictionary<string, SamlArtifactData> repository;
        private readonly ILogger<ISamlArtifactStore> logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="SamlInMemoryArtifactStore"/> class.
        /// </summary>
        /// <param name="logger">An instance of a <see cref="ILogger"/>.</param>
        public SamlInMemoryArtifactStore(
            ILogger<ISamlArtifactStore> logger)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            repository = new ConcurrentDictionary<string, SamlArtifactData>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SamlInMemoryArtifactStore"/> class.
        /// </summary>
        /// <param name="repository">A <see cref="ConcurrentDictionary{TKey,TValue}"/> to store the key/value pairs in.</param>
        /// <param name="logger">An instance of a <see cref="ILogger"/>.</param>
        internal SamlInMemoryArtifactStore(
            ConcurrentDictionary<string, SamlArtifactData> repository,
            ILogger<ISamlArtifactStore> logger)
        {
            // A null repository is replaced by a new empty one instead of being rejected.
            this.repository = repository ?? new ConcurrentDictionary<string, SamlArtifactData>();
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <inheritdoc />
        public Task<SamlArtifactData> Get(string artifact)
        {
            // A blank artifact is treated as a miss and returns null, not an error.
            if (string.IsNullOrWhiteSpace(artifact))
            {
                return Task.FromResult<SamlArtifactData>(null);
            }

            if (!repository.TryGetValue(artifact, out var artifactData))
            {
                return Task.FromResult<SamlArtifactData>(null);
            }

            return Task.FromResult(artifactData);
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentNullException"> When the artifact is null or whitespace or the artifact data is null.</exception>
        public Task Store(string artifact, SamlArtifactData artifactData)
        {
            // Logged on every call, before the arguments are checked, so even calls that then fail
            // still write this line.
            logger.LogInformation("You are storing sensitive SAML artifact data in the in-memory version of the " +
                            "SAML artifact store. If you are using Artifact binding in production, you will want " +
                            "to switch to a different store implementation.");

            if (artifactData == null)
            {
                throw new ArgumentNullException(nameof(artifactData));
            }

            if (string.IsNullOrWhiteSpace(artifact))
            {
                throw new ArgumentNullException(nameof(artifact));
            }

            // The first value stored for an artifact is kept, and a later Store with the same key
            // is silently ignored. The check and the write are separate steps, so two calls
            // running at the same moment can still overwrite each other.
            if (!repository.TryGetValue(artifact, out _))
            {
                repository[artifact] = artifactData;
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task Remove(string artifact)
        {
            // A blank artifact is ignored, and removing a key that is absent is not an error.
            if (!string.IsNullOrWhiteSpace(artifact))
            {
                repository.TryRemove(artifact, out _);
            }
            return Task.CompletedTask;
        }
    }
}
