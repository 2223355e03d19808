/*
 * Immutable outcome of an authorization check. The constructor is private, so callers either use
 * the shared Success instance or build a refusal through Failed. A refusal carries advice strings
 * explaining it.
 */
using System;
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Interfaces;

namespace GalviZa.Manager.Authorization
{
    public class AuthorizationResult : IAuthorizationResult
    {
        /// <summary>
        /// Calling Failed() with no arguments passes an empty array through params, so the result
        /// has no advice rather than null advice.
        /// </summary>
        public static IAuthorizationResult Failed(params string[] failureAdvice)
        {
            return new AuthorizationResult(false, failureAdvice);
        }

        private AuthorizationResult(bool isAuthorized, params string[] failureAdvice)
        {
            this.IsAuthorized = isAuthorized;
            // Only an explicitly passed null array throws here; omitted params arrive as an empty
            // array, which is how Success gets empty advice.
            FailureAdvice = failureAdvice ?? throw new ArgumentNullException(nameof(failureAdvice));
        }
        
        public bool IsAuthorized { get; }

        /// <summary>
        /// Gets a collection of authorization failure reasons.
        /// </summary>
        public IEnumerable<string> FailureAdvice { get; }

        /// <summary>
        /// Created once and shared by every caller, so Success results are the same object and
        /// carry no advice.
        /// </summary>
        public static IAuthorizationResult Success { get; } = new AuthorizationResult(true);

    }
}
