using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Cydetra.DynamicAuthenticationProviders.Configuration;

namespace Cydetra.DynamicAuthenticationProviders.Stores;

/// <summary>
/// Base for stores that keep schemes in serialized form; turns a stored row back into a scheme.
/// </summary>
public abstract class BaseAuthenticationSchemeStore : IAuthenticationSchemeStore
{
	private readonly DynamicAuthenticationSchemeOptions options;

	protected BaseAuthenticationSchemeStore(IOptions<DynamicAuthenticationSchemeOptions> options)
	{
		this.options = options?.Value ?? throw new ArgumentNullException(nameof(options));
	}

	public abstract Task AddScheme(DynamicAuthenticationScheme scheme);

	public abstract Task<DynamicAuthenticationScheme?> GetScheme(string scheme);

	public abstract Task<IEnumerable<DynamicAuthenticationScheme>> GetAllSchemes();

	/// <summary>
	/// The options are read back as the options type of the handler (TOptions of
	/// AuthenticationHandler&lt;TOptions&gt;). Throws when the handler type could not be resolved
	/// or is no authentication handler.
	/// </summary>
	protected DynamicAuthenticationScheme Map(string name, string? displayName, Type handlerType, string options)
	{
		if (handlerType is null)
		{
			throw new ArgumentNullException(nameof(handlerType), $"Handler type of scheme '{name}' could not be loaded");
		}

		var optionsType = GetOptionsType(handlerType)
			?? throw new InvalidOperationException($"'{handlerType}' is not an authentication handler");
		var schemeOptions = (AuthenticationSchemeOptions)JsonConvert.DeserializeObject(options, optionsType, this.options.SerializerSettings)!;

		return new DynamicAuthenticationScheme(name, displayName, handlerType, schemeOptions);
	}

	private static Type? GetOptionsType(Type handlerType)
	{
		for (var type = handlerType; type != null; type = type.BaseType)
		{
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(AuthenticationHandler<>))
			{
				return type.GetGenericArguments()[0];
			}
		}

		return null;
	}
}
