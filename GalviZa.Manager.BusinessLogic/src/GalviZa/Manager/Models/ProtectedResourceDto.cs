/*
 * Describes a protected resource with its scopes, claims, properties, signing algorithms and
 * secrets; each collection starts empty rather than null.
 */
using System;
using System.Collections.Generic;

using GalviZa.Manager.BusinessLogic.Logic.Services;

namespace GalviZa.Manager.Models;

public class ProtectedResourceDto
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public string Description { get; set; }
    public bool RequireResourceIndicator { get; set; }
    public bool Enabled { get; set; }
    public DateTime Created { get; set; }

    /// <summary>
    /// Secrets is the only property here marked with IgnorePropertyComparison.
    /// </summary>
    [IgnorePropertyComparison]
    public List<SecretDto> Secrets { get; set; } = new();

    public List<ScopeDto> Scopes { get; set; } = new();

    public List<string> AllowedClaims { get; set; } = new();

    public IList<PropertyDto> Properties { get; set; } = new List<PropertyDto>();

    public List<string> AllowedAccessTokenSigningAlgorithms { get; set; } = new();

    public bool NonEditable { get; set; }
}
