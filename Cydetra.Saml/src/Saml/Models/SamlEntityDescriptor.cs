namespace Cydetra.Saml.Models;

using System;
using Cydetra.IdentityModel.Metadata;

/// <summary>
/// Represents an entity descriptor in a SAML Metadata document
/// </summary>
public class SamlEntityDescriptor : EntityDescriptor
{
    /// <summary>
    /// Metadata expiry fields; CacheDuration is kept as raw text and not parsed.
    /// </summary>
    public DateTime? ValidUntil { get; set; }

    public string CacheDuration { get; set; }

    public string Version { get; set; }
}
