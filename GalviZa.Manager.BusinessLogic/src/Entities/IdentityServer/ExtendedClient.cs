using GalviZa.Manager.BusinessLogic.Entities.Services;
using System;
using System.Security.Cryptography.X509Certificates;
using Duende.IdentityServer.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.IdentityServer;

/// <summary>
/// Extended data for a client
/// </summary>
public class ExtendedClient
{
	/// <summary>
	/// A new GUID string is generated for each instance unless one is assigned afterwards.
	/// </summary>
	public string Id { get; set; } = Guid.NewGuid().ToString();

	/// <value>The normalized client id.</value>
	public string NormalizedClientId { get; set; }

	/// <value>The normalized client name.</value>
	public string NormalizedClientName { get; set; }

	/// <value>The description.</value>
	public string Description { get; set; }

	/// <value>The reserved.</value>
	public bool Reserved { get; set; }

	/// <summary>
	/// The clientId links this extended data to its client.
	/// </summary>
	public string ClientId { get; set; }

  /// <summary>
  /// ClientType is nullable, so an extended record may carry no client type at all.
  /// </summary>
  public GenericClientType? ClientType { get; set; }



  

}
