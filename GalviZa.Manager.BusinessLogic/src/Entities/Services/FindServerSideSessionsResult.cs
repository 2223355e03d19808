using System;
using System.Collections.Generic;
using GalviZa.Manager.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

/// <summary>
/// Represents the result of finding server-side sessions.
/// </summary>
public class FindServerSideSessionsResult
{

	/// <summary>
	/// Gets the results.
	/// </summary>
	public IEnumerable<ServerSideSession> Results { get; }

	/// <summary>
	/// Gets the total number of sessions
	/// </summary>
	public int TotalSessions { get; }

	/// <summary>
	/// Initializes a new instance of the FindServerSideSessionsResult class.
	/// </summary>
	/// <param name="results">The results.</param>
	/// <param name="totalSessions">The total sessions.</param>
	public FindServerSideSessionsResult(IEnumerable<ServerSideSession> results, int totalSessions)
	{
		// A null results sequence is rejected with an exception, whereas any totalSessions value
		// is accepted as given. The total may therefore exceed the number of results, as happens
		// when the results hold a single page.
		TotalSessions = totalSessions;
		Results = results ?? throw new ArgumentNullException(nameof(results));
	}
}
