using System;
using System.Security.Cryptography.X509Certificates;
using Duende.IdentityServer.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.IdentityServer;

/// <summary>
/// Extended data for an api resource
/// </summary>
public class ExtendedApiResource
{
	/// <summary>
	/// </summary>
	public string Id { get; set; } = Guid.NewGuid().ToString();

	/// <value>The normalized name.</value>
	public string NormalizedName { get; set; }

	/// <value>The reserved.</value>
	public bool Reserved { get; set; }

	/// <value>The resource name.</value>
  public string ApiResourceName { get; set; }
}
