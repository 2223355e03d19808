/*
 * Maps each concrete generic client type onto the public or confidential grouping used when
 * deciding which compliance rules apply.
 */
using GalviZa.Manager.BusinessLogic.Compliance.Models;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Compliance.Extensions
{
	public static class ClientTypeGroupingExtensions
	{
		public static ClientTypeGrouping ToClientTypeGrouping(this GenericClientType type)
		{
			// Any value not named in either arm falls back to All rather than throwing.
			return type switch
			{
				GenericClientType.Native or
				GenericClientType.Device or
				GenericClientType.BrowserBased or
				GenericClientType.LegacyClientSide or
				GenericClientType.NativePKCE => ClientTypeGrouping.OidcPublic,

				GenericClientType.ServerSide or
				GenericClientType.Machine or
				GenericClientType.ServerSidePKCE or
				GenericClientType.CIBAMachine => ClientTypeGrouping.OidcConfidential,

				_ => ClientTypeGrouping.All
			};
		}
	}
}
