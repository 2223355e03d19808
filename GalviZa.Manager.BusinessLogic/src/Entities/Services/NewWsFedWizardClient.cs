using GalviZa.Manager.Models;
using GalviZa.Manager.BusinessLogic.Models.Clients;

namespace GalviZa.Manager.BusinessLogic.Entities.Services
{
	/// <summary>
	/// WsFed Wizard based client
	/// </summary>
	public class NewWsFedWizardClient : NewGenericWizardClient
	{
		/// <summary>
		/// ctor
		/// </summary>
		public NewWsFedWizardClient()
		{
			// The client type is fixed to WsFed, while the setter remains public.
			this.ClientType = GenericClientType.WsFed;
		}
	}
}
