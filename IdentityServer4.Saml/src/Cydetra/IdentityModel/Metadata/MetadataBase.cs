/*
 * Base for metadata types; each carries a settable SigningCredentials, null unless assigned.
 */
using Microsoft.IdentityModel.Tokens;

namespace Cydetra.IdentityModel.Metadata
{
    public abstract class MetadataBase
    {
        protected MetadataBase() { }
        
        public SigningCredentials SigningCredentials { get; set; }
    }
}
