/*
 * Tests whether two client type groupings share at least one flag bit.
 */
using GalviZa.Manager.BusinessLogic.Compliance.Models;

namespace GalviZa.Manager.BusinessLogic.Compliance.Extensions
{
	public static class ApplicableClientTypeExtensions
	{
		/// <summary>
		/// A zero grouping on either side always gives false.
		/// </summary>
		public static bool Intersects(
			this ClientTypeGrouping first,
			ClientTypeGrouping second
		) => (first & second) != 0;
	}
}
