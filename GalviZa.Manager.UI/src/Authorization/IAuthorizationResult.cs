/*
 * Outcome of an authorization check, with advice strings that explain any failure.
 */
using System.Collections.Generic;

namespace GalviZa.Manager.Authorization;

public interface IAuthorizationResult
{
    public bool IsAuthorized { get; }
    public IEnumerable<string> FailureAdvice { get; }
}
