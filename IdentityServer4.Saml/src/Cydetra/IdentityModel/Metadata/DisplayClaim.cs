/*
 * Describes a claim for display, with optional name, value, description and flags. ClaimType is
 * required at construction, throws on null, and cannot be changed from outside afterwards.
 */
using System;

namespace Cydetra.IdentityModel.Metadata
{
    public class DisplayClaim
    {
        public DisplayClaim(string claimType)
        {
            this.ClaimType = claimType ?? throw new ArgumentNullException(nameof(claimType));
        }

        public string ClaimType { get; private set; }
        
        public string DisplayName { get; set; }
        
        public string DisplayValue { get; set; }
        
        public string Description { get; set; }
        
        public bool Optional { get; set; }
        
        public bool WriteOptionalAttribute { get; set; }
    }
}
