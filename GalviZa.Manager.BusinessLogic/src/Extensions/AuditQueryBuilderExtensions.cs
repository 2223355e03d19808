using CYDETRA.Audit;

namespace GalviZa.Manager.BusinessLogic.Extensions
{
	/// <summary>
	/// A set of helper methods to assist in the building of <see cref="IAuditQuery"/> objects.
	/// </summary>
	public static class AuditQueryBuilderExtensions
	{
		/// <summary>
		/// Sets this query to retrieve events that have the specified string value.
		/// </summary>
		/// <param name="query">This audit query.</param>
		/// <param name="queryValue">The string value to query.</param>
		/// <param name="filter">A filter method that returns an <see cref="IAuditQuery"/> by applying
		/// the correct match against the specified string.</param>
		/// <returns>The audit query.</returns>
		public static IAuditQuery WithStringQueryArgument(this IAuditQuery query, string queryValue, 
			System.Func<Matches, string, IAuditQuery> filter)
		{
			// Null or empty values leave the query unchanged. Otherwise the filter's result
			// replaces it, always matching exactly rather than partially.
			if (!string.IsNullOrEmpty(queryValue)) query = filter(Matches.Exactly, queryValue);
			return query;
		}
	}
}
