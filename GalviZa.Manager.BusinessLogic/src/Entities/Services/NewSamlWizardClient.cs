using GalviZa.Manager.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.Services
{
	/// <summary>
	/// SAML specific wizard client
	/// </summary>
	public class NewSamlWizardClient : NewGenericWizardClient
	{
		/// <summary>
		/// ctor
		/// </summary>
		public NewSamlWizardClient()
		{
			// The SAML client type is fixed at construction, but callers can still overwrite it
			// through the inherited setter.
			this.ClientType = GenericClientType.Saml;
		}
		/// <summary>
		/// Acs endpoint
		/// </summary>
		public string ACSEndpoint { get; set; }
		/// <summary>
		/// Slo endpoint
		/// </summary>
		public string SLOEndpoint { get; set; }
		/// <summary>
		/// Ars endpoint
		/// </summary>
		public string ARSEndpoint { get; set; }

		/// <summary>
		/// Acs binding
		/// </summary>
		public string ACSBindingType { get; set; }
		/// <summary>
		/// Slo binding
		/// </summary>
		public string SLOBindingType { get; set; }
		/// <summary>
		/// Ars binding
		/// </summary>
		public string ARSBindingType { get; set; }

		/// <summary>
		/// Acs endpoint index
		/// </summary>
		public int ACSEndpointIndex { get; set; }

		/// <summary>
		/// Slo endpoint index
		/// </summary>
		public int SLOEndpointIndex { get; set; }

		/// <summary>
		/// Ars endpoint index
		/// </summary>
		public int ARSEndpointIndex { get; set; }

	}
}
