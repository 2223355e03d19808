using System;
using Microsoft.AspNetCore.Authentication;

namespace Cydetra.DynamicAuthenticationProviders.Stores;

/// <summary>
/// An authentication scheme added at runtime, with the options its handler runs with.
/// </summary>
public class DynamicAuthenticationScheme : AuthenticationScheme
{
	public DynamicAuthenticationScheme(string name, string? displayName, Type handlerType, AuthenticationSchemeOptions options)
		: base(name, displayName, handlerType)
	{
		Options = options ?? throw new ArgumentNullException(nameof(options));
	}

	public AuthenticationSchemeOptions Options { get; }
}
