using System;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;

namespace Cydetra.DynamicAuthenticationProviders.Serializers.Entities;

/// <summary>
/// The storable settings of AuthenticationSchemeOptions. A null member is "not set": ToOptions
/// leaves the target's value for it.
/// </summary>
public class AuthenticationSchemeOptionsLite
{
	public AuthenticationSchemeOptionsLite()
	{
	}

	/// <summary>
	/// Null options leave every member null, so ToOptions then changes nothing.
	/// </summary>
	public AuthenticationSchemeOptionsLite(AuthenticationSchemeOptions? options)
	{
		if (options is null)
		{
			return;
		}

		ClaimsIssuer = options.ClaimsIssuer;
		ForwardDefault = options.ForwardDefault;
		ForwardAuthenticate = options.ForwardAuthenticate;
		ForwardChallenge = options.ForwardChallenge;
		ForwardForbid = options.ForwardForbid;
		ForwardSignIn = options.ForwardSignIn;
		ForwardSignOut = options.ForwardSignOut;
	}

	public string? ClaimsIssuer { get; set; }
	public string? ForwardDefault { get; set; }
	public string? ForwardAuthenticate { get; set; }
	public string? ForwardChallenge { get; set; }
	public string? ForwardForbid { get; set; }
	public string? ForwardSignIn { get; set; }
	public string? ForwardSignOut { get; set; }

	/// <summary>
	/// A null target is ignored. An empty string is not null, so it does overwrite the target's
	/// value.
	/// </summary>
	public void ToOptions(AuthenticationSchemeOptions? options)
	{
		if (options is null)
		{
			return;
		}

		options.ClaimsIssuer = ClaimsIssuer ?? options.ClaimsIssuer;
		options.ForwardDefault = ForwardDefault ?? options.ForwardDefault;
		options.ForwardAuthenticate = ForwardAuthenticate ?? options.ForwardAuthenticate;
		options.ForwardChallenge = ForwardChallenge ?? options.ForwardChallenge;
		options.ForwardForbid = ForwardForbid ?? options.ForwardForbid;
		options.ForwardSignIn = ForwardSignIn ?? options.ForwardSignIn;
		options.ForwardSignOut = ForwardSignOut ?? options.ForwardSignOut;
	}
}

/// <summary>
/// The storable settings of RemoteAuthenticationOptions.
/// </summary>
public class RemoteAuthenticationOptionsLite : AuthenticationSchemeOptionsLite
{
	public RemoteAuthenticationOptionsLite()
	{
	}

	/// <summary>
	/// The base constructor runs first and also returns early on null.
	/// </summary>
	public RemoteAuthenticationOptionsLite(RemoteAuthenticationOptions? options) : base(options)
	{
		if (options is null)
		{
			return;
		}

		CallbackPath = options.CallbackPath;
		SignInScheme = options.SignInScheme;
		SaveTokens = options.SaveTokens;
		RemoteAuthenticationTimeout = options.RemoteAuthenticationTimeout;
		BackchannelTimeout = options.BackchannelTimeout;
		AccessDeniedPath = options.AccessDeniedPath;
		ReturnUrlParameter = options.ReturnUrlParameter;
	}

	/// <summary>
	/// A nullable PathString, so "unset" differs from an empty path.
	/// </summary>
	public PathString? CallbackPath { get; set; }
	public string? SignInScheme { get; set; }
	public bool? SaveTokens { get; set; }
	public TimeSpan? RemoteAuthenticationTimeout { get; set; }
	public TimeSpan? BackchannelTimeout { get; set; }
	public PathString? AccessDeniedPath { get; set; }
	public string? ReturnUrlParameter { get; set; }

	/// <summary>
	/// This is an overload, not an override. The argument's static type picks it, and it applies
	/// the base members first.
	/// </summary>
	public void ToOptions(RemoteAuthenticationOptions? options)
	{
		if (options is null)
		{
			return;
		}

		base.ToOptions(options);

		options.CallbackPath = CallbackPath ?? options.CallbackPath;
		options.SignInScheme = SignInScheme ?? options.SignInScheme;
		options.SaveTokens = SaveTokens ?? options.SaveTokens;
		options.RemoteAuthenticationTimeout = RemoteAuthenticationTimeout ?? options.RemoteAuthenticationTimeout;
		options.BackchannelTimeout = BackchannelTimeout ?? options.BackchannelTimeout;
		options.AccessDeniedPath = AccessDeniedPath ?? options.AccessDeniedPath;
		options.ReturnUrlParameter = ReturnUrlParameter ?? options.ReturnUrlParameter;
	}
}
