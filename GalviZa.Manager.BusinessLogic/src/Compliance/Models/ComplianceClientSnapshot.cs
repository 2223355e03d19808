/*
 * Immutable snapshot pairing a client's id and type grouping with the client itself.
 */
using GalviZa.Manager.BusinessLogic.Compliance.Extensions;

namespace GalviZa.Manager.BusinessLogic.Compliance.Models
{
	public sealed record ComplianceClientSnapshot<TClient>(
		string ClientId,
		ClientTypeGrouping ClientTypeGrouping,
		TClient Client
	);
}
