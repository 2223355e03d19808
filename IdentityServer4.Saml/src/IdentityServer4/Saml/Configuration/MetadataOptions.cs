using System;
using System.Collections.Generic;

namespace IdentityServer4.Saml.Configuration
{
    /// <summary>
    /// What a metadata document says besides endpoints and keys.
    /// </summary>
    public class MetadataOptions
    {
        /// <summary>xs:duration for which the document may be cached (default "PT15M").</summary>
        public string CacheDuration { get; set; }

        /// <summary>Seconds from now until the document is no longer valid; none when null.</summary>
        public int? ValidUntilInterval { get; set; }

        public OrganizationDetails OrganizationDetails { get; set; }

        public List<Contact> ContactDetails { get; set; }
    }

    public class OrganizationDetails
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public Uri Url { get; set; }
    }
}
