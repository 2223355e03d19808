/*
 * Holds one set of matched server-side sessions together with a separate total count, both fixed
 * at construction.
 */
using System;
using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

public class FindServerSideSessionsResult
{
    public IEnumerable<ServerSideSession> Results { get; }
    public int TotalSessions { get; }

    public FindServerSideSessionsResult(IEnumerable<ServerSideSession> results, int totalSessions)
    {
        TotalSessions = totalSessions;
        // Null results throw ArgumentNullException; totalSessions is not checked.
        Results = results ?? throw new ArgumentNullException(nameof(results));
    }

    
}
