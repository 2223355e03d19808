/*
 * Carries allowed values for a claim type together with a separate total count.
 */
using System.Collections.Generic;

namespace GalviZa.Manager.Models
{
    public class ClaimTypeAllowedValues
    {
        public int TotalAllowedValues { get; set; }

        public IEnumerable<string> AllowedValues { get; set; }
    }
}
