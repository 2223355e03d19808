using System;
using GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra;
using GalviZa.Manager.BusinessLogic.Logic.Extensions;
using Microsoft.AspNetCore.Authentication;
using Newtonsoft.Json;

namespace GalviZa.Manager.BusinessLogic.Entities.CydetraIdentityProvider
{
	/// <summary>
	/// Cydetra based identityprovider
	/// </summary>
	public class CydetraIdentityProviderEntity
	{
    
    /// <inheritdoc />
    public CydetraIdentityProviderEntity()
    {

    }

    /// <inheritdoc />
    public CydetraIdentityProviderEntity(string scheme, string displayName, Type handlerType, AuthenticationSchemeOptions options)
    {
      // This stores only a description of the provider: the handler's type name and its options
      // serialized as JSON text.
      Name = scheme;
      DisplayName = displayName;
      // The handler type is recorded without its assembly version, so a newer build of the handler
      // assembly can still be resolved by HandlerTypeObj.
      HandlerType = handlerType.AssemblyNameWithoutVersion();
      // These serializer settings must match the ones used later to read the options back, or the
      // round trip can fail.
      Options = JsonConvert.SerializeObject(options, CydetraDynamicAuthSerializationSettings.Settings);
    }

    /// <summary>
    /// Identity provider name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Identity provider display name
    /// </summary>
    public string DisplayName { get; set; }

    /// <summary>
    /// Identity provider handler class
    /// </summary>
    public string HandlerType { get; set; }

    /// <summary>
    /// Identity provider options
    /// </summary>
    public string Options { get; set; }

    /// <summary>
    /// Returns the handler type as a Type object
    /// </summary>
    public Type HandlerTypeObj => Type.GetType(HandlerType);

  }
}
