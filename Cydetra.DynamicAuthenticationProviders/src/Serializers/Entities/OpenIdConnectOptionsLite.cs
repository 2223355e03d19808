using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Http;

namespace Cydetra.DynamicAuthenticationProviders.Serializers.Entities;

/// <summary>
/// The storable settings of OpenIdConnectOptions (no events, handlers or back-channel objects).
/// </summary>
public class OpenIdConnectOptionsLite : RemoteAuthenticationOptionsLite
{
	/// <summary>
	/// Used by the JSON reader; every nullable member starts null, which means "not set".
	/// </summary>
	public OpenIdConnectOptionsLite()
	{
	}

	/// <summary>
	/// Null options leave the nullable members null and Scope and the parameters empty.
	/// </summary>
	public OpenIdConnectOptionsLite(OpenIdConnectOptions? options) : base(options)
	{
		if (options is null)
		{
			return;
		}

		Authority = options.Authority;
		ClientId = options.ClientId;
		ClientSecret = options.ClientSecret;
		GetClaimsFromUserInfoEndpoint = options.GetClaimsFromUserInfoEndpoint;
		RequireHttpsMetadata = options.RequireHttpsMetadata;
		MetadataAddress = options.MetadataAddress;
		MaxAge = options.MaxAge;
		SignedOutCallbackPath = options.SignedOutCallbackPath;
		SignedOutRedirectUri = options.SignedOutRedirectUri;
		RefreshOnIssuerKeyNotFound = options.RefreshOnIssuerKeyNotFound;
		AuthenticationMethod = options.AuthenticationMethod;
		Resource = options.Resource;
		ResponseMode = options.ResponseMode;
		ResponseType = options.ResponseType;
		Prompt = options.Prompt;
		RemoteSignOutPath = options.RemoteSignOutPath;
		SignOutScheme = options.SignOutScheme;
		UseTokenLifetime = options.UseTokenLifetime;
		SkipUnrecognizedRequests = options.SkipUnrecognizedRequests;
		DisableTelemetry = options.DisableTelemetry;
		UsePkce = options.UsePkce;
		AutomaticRefreshInterval = options.AutomaticRefreshInterval;
		RefreshInterval = options.RefreshInterval;
		MapInboundClaims = options.MapInboundClaims;
		// The scopes and parameters are copied into new collections, so later changes to the
		// options do not reach the lite form.
		Scope = options.Scope.ToList();
		PushedAuthorizationBehavior = options.PushedAuthorizationBehavior;
		AdditionalAuthorizationParameters = new Dictionary<string, string>(options.AdditionalAuthorizationParameters);
	}

	public string? Authority { get; set; }
	public string? ClientId { get; set; }
	public string? ClientSecret { get; set; }
	public bool? GetClaimsFromUserInfoEndpoint { get; set; }
	public bool? RequireHttpsMetadata { get; set; }
	public string? MetadataAddress { get; set; }
	public TimeSpan? MaxAge { get; set; }
	public PathString? SignedOutCallbackPath { get; set; }
	public string? SignedOutRedirectUri { get; set; }
	public bool? RefreshOnIssuerKeyNotFound { get; set; }
	public OpenIdConnectRedirectBehavior? AuthenticationMethod { get; set; }
	public string? Resource { get; set; }
	public string? ResponseMode { get; set; }
	public string? ResponseType { get; set; }
	public string? Prompt { get; set; }
	public PathString? RemoteSignOutPath { get; set; }
	public string? SignOutScheme { get; set; }
	public bool? UseTokenLifetime { get; set; }
	public bool? SkipUnrecognizedRequests { get; set; }
	public bool? DisableTelemetry { get; set; }
	public bool? UsePkce { get; set; }
	public TimeSpan? AutomaticRefreshInterval { get; set; }
	public TimeSpan? RefreshInterval { get; set; }
	public bool? MapInboundClaims { get; set; }

	/// <summary>
	/// When set, replaces the default scopes of the options.
	/// </summary>
	public ICollection<string>? Scope { get; set; } = new List<string>();

	public PushedAuthorizationBehavior PushedAuthorizationBehavior { get; set; }
	public IDictionary<string, string>? AdditionalAuthorizationParameters { get; set; } = new Dictionary<string, string>();

	/// <summary>
	/// New options with the set members laid over the defaults.
	/// </summary>
	public OpenIdConnectOptions ToOptions()
	{
		// A fresh instance supplies the defaults for unset members and for the events and handlers
		// the lite form does not carry.
		var options = new OpenIdConnectOptions();
		// Base members are applied first, and nothing below touches them again.
		base.ToOptions(options);

		// Only null falls back to the default. A stored false or zero still replaces it.
		options.Authority = Authority ?? options.Authority;
		options.ClientId = ClientId ?? options.ClientId;
		options.ClientSecret = ClientSecret ?? options.ClientSecret;
		options.GetClaimsFromUserInfoEndpoint = GetClaimsFromUserInfoEndpoint ?? options.GetClaimsFromUserInfoEndpoint;
		options.RequireHttpsMetadata = RequireHttpsMetadata ?? options.RequireHttpsMetadata;
		options.MetadataAddress = MetadataAddress ?? options.MetadataAddress;
		options.MaxAge = MaxAge ?? options.MaxAge;
		options.SignedOutCallbackPath = SignedOutCallbackPath ?? options.SignedOutCallbackPath;
		options.SignedOutRedirectUri = SignedOutRedirectUri ?? options.SignedOutRedirectUri;
		options.RefreshOnIssuerKeyNotFound = RefreshOnIssuerKeyNotFound ?? options.RefreshOnIssuerKeyNotFound;
		options.AuthenticationMethod = AuthenticationMethod ?? options.AuthenticationMethod;
		options.Resource = Resource ?? options.Resource;
		options.ResponseMode = ResponseMode ?? options.ResponseMode;
		options.ResponseType = ResponseType ?? options.ResponseType;
		options.Prompt = Prompt ?? options.Prompt;
		options.RemoteSignOutPath = RemoteSignOutPath ?? options.RemoteSignOutPath;
		options.SignOutScheme = SignOutScheme ?? options.SignOutScheme;
		options.UseTokenLifetime = UseTokenLifetime ?? options.UseTokenLifetime;
		options.SkipUnrecognizedRequests = SkipUnrecognizedRequests ?? options.SkipUnrecognizedRequests;
		options.DisableTelemetry = DisableTelemetry ?? options.DisableTelemetry;
		options.UsePkce = UsePkce ?? options.UsePkce;
		options.AutomaticRefreshInterval = AutomaticRefreshInterval ?? options.AutomaticRefreshInterval;
		options.RefreshInterval = RefreshInterval ?? options.RefreshInterval;
		options.MapInboundClaims = MapInboundClaims ?? options.MapInboundClaims;
		// This member is not nullable, so it has no "unset" state: the stored value, or 0 when the
		// JSON lacks it, always replaces the default.
		options.PushedAuthorizationBehavior = PushedAuthorizationBehavior;

		// Scope starts as an empty list, so a lite form read without Scope clears the default
		// scopes. Only a Scope set to null in code keeps them.
		if (Scope != null)
		{
			options.Scope.Clear();
			foreach (var scope in Scope)
			{
				options.Scope.Add(scope);
			}
		}

		// Parameters are laid over the defaults key by key; a stored key replaces the default for
		// that key, and other default keys stay.
		foreach (var parameter in AdditionalAuthorizationParameters ?? new Dictionary<string, string>())
		{
			options.AdditionalAuthorizationParameters[parameter.Key] = parameter.Value;
		}

		return options;
	}
}
