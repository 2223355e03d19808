using Microsoft.IdentityModel.Tokens;
using System;

namespace Cydetra.Saml.Services
{
    /// <summary>
    /// Represents a SAML security key and recommended signing algorithm.
    /// </summary>
    public class SamlSecurityKey
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SamlSecurityKey"/> class.
        /// </summary>
        /// <param name="key">A security key.</param>
        /// <param name="signingAlgorithm">A signing algorithm.</param>
        public SamlSecurityKey(SecurityKey key, string signingAlgorithm)
        {
            // Checked before the key, so when both arguments are invalid the exception names
            // signingAlgorithm.
            if (string.IsNullOrWhiteSpace(signingAlgorithm))
            {
                throw new ArgumentNullException(nameof(signingAlgorithm));
            }

            Key = key ?? throw new ArgumentNullException(nameof(key));
            SigningAlgorithm = signingAlgorithm;
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        public SecurityKey Key { get; }

        /// <summary>
        /// Gets the signing algorithm.
        /// </summary>
        public string SigningAlgorithm { get; }
    }
}
