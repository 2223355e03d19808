using GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra;
using GalviZa.Manager.BusinessLogic.Logic.Extensions;
using Microsoft.AspNetCore.Authentication;
using System;

// Written without nullable annotations: the context requires HandlerType and Options only, so
// DisplayName is an optional column, as the store's migrations make it.
#nullable disable

namespace GalviZa.Manager.BusinessLogic.Entities;

public class CydetraIdentityProviderEntity
{
    public CydetraIdentityProviderEntity()
    {
    }

    /// <summary>
    /// Stores the handler type by assembly-qualified name without version and the options as
    /// serialized text, so the entity can be persisted.
    /// </summary>
    public CydetraIdentityProviderEntity(string scheme, string displayName, Type handlerType,
        AuthenticationSchemeOptions options)
    {
        Name = scheme;
        DisplayName = displayName;
        HandlerType = handlerType.AssemblyNameWithoutVersion();
        Options = CydetraDynamicAuthSerializationSettings.SerializeObject(options);
    }

    public string Name { get; set; }
    public string DisplayName { get; set; }
    public string HandlerType { get; set; }
    public string Options { get; set; }

    /// <summary>
    /// Resolved on every access, and gives null when the type cannot be loaded.
    /// </summary>
    public Type HandlerTypeObj => Type.GetType(HandlerType);
}
