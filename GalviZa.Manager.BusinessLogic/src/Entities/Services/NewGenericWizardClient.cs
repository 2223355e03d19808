using GalviZa.Manager.Models;
using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Entities.Services
{
	/// <summary>
	/// Generic wizard client
	/// </summary>
	public class NewGenericWizardClient
	{
		/// <summary>
		/// The client type
		/// </summary>
		public GenericClientType ClientType { get; set; }
		/// <summary>
		/// Client id (unique)
		/// </summary>
		public string ClientId { get; set; }

		/// <summary>
		/// The name
		/// </summary>
		public string ClientName { get; set; }

		/// <summary>
		/// The client uri
		/// </summary>
		public string ClientUri { get; set; }

		/// <summary>
		/// The logo uri
		/// </summary>
		public string LogoUri { get; set; }

		/// <summary>
		/// The description
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Require consent
		/// </summary>
		public bool RequireConsent { get; set; }

		/// <summary>
		/// Ciba lifetime
		/// </summary>
		public int? CibaLifetime { get; set; }

		/// <summary>
		/// The polling interval
		/// </summary>
		public int? PollingInterval { get; set; }
		/// <summary>
		/// The redirect uris
		/// </summary>
		public IList<string> RedirectUris { get; set; } = new List<string>();
		/// <summary>
		/// The post logout redirect uris
		/// </summary>
		public IList<string> PostLogoutRedirectUris { get; set; } = new List<string>();
		/// <summary>
		/// The allowed scopes
		/// </summary>
		public IList<string> AllowedScopes { get; set; } = new List<string>();

		/// <summary>
		/// The allowed cors origins
		/// </summary>
		public IList<string> AllowedCorsOrigins { get; set; } = new List<string>();
		/// <summary>
		/// The secrets
		/// </summary>
		public IList<Secret> Secrets { get; set; } = new List<Secret>();

	}
}
