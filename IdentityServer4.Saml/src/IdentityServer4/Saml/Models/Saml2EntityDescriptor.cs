/*
 * Adds an optional expiry time and a cache duration string to the metadata entity descriptor.
 */
using System;
using Cydetra.IdentityModel.Metadata;

namespace IdentityServer4.Saml.Models
{
    public class Saml2EntityDescriptor : EntityDescriptor
    {
        public DateTime? ValidUntil { get; set; }
        public string CacheDuration { get; set; }
    }
}
