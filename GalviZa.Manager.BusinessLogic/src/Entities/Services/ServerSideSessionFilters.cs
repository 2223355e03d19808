using GalviZa.Manager.BusinessLogic.Logic.Extensions;
using System;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

/// <summary>
/// Filters for finding server-side sessions
/// </summary>
public class ServerSideSessionFilters
{

	/// <summary>
	/// Gets the created.
	/// </summary>
	public DateTime Created { get; }

	/// <summary>
	/// Gets the expires.
	/// </summary>
	public DateTime Expires { get; }

	/// <summary>
	/// Gets the query.
	/// </summary>
	/// <value>The query.</value>
	public string Query { get; }

	/// <summary>
	/// Gets the sort.
	/// </summary>
	/// <value>The sort.</value>
	public string Sort { get; set; }


	/// <summary>
	/// Gets or sets whether expired sessions are filtered.
	/// </summary>
	public bool FilterExpired { get; set; }


	/// <summary>
	/// Initializes a new instance of the ServerSideSessionFilters class.
	/// </summary>
	/// <param name="created">The created.</param>
	/// <param name="expires">The expires.</param>
	/// <param name="query">The query.</param>
	/// <param name="sort">The sort.</param>
	/// <param name="filterExpired">Whether expired sessions are filtered.</param>
	public ServerSideSessionFilters(DateTime created, DateTime expires, string query, string sort, bool filterExpired = false)
  {
    // Both bounds are normalised through StripLocal; the flag differs between them, false for
    // Created and true for Expires, so the start and end of the range are handled differently.
    Query = query;
    Created = created.StripLocal(false);
    Expires = expires.StripLocal(true);
    Sort = sort;
    FilterExpired = filterExpired;
  }
}
