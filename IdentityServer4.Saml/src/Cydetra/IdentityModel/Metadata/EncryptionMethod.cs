/*
 * Wraps an encryption algorithm URI, which the constructor requires to be non-null.
 */
using System;

namespace Cydetra.IdentityModel.Metadata
{
    public class EncryptionMethod
    {
        public EncryptionMethod(Uri algorithm)
        {
            this.Algorithm = algorithm ?? throw new ArgumentNullException(nameof(algorithm));
        }

        public Uri Algorithm { get; set; }
    }
}
