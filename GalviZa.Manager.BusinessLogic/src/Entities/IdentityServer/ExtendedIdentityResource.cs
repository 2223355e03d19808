using System;
using System.Security.Cryptography.X509Certificates;
using Duende.IdentityServer.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.IdentityServer;

/// <summary>
/// Extended data for an identity resource
/// </summary>
public class ExtendedIdentityResource
{
	/// <summary>
	/// A new GUID string is generated for each instance; IdentityResourceName links the record to
	/// its identity resource.
	/// </summary>
	public string Id { get; set; } = Guid.NewGuid().ToString();

	/// <value>The normalized name.</value>
	public string NormalizedName { get; set; }

	/// <value>The reserved.</value>
	public bool Reserved { get; set; }

	/// <value>The resource name.</value>
	public string IdentityResourceName { get; set; }
}
