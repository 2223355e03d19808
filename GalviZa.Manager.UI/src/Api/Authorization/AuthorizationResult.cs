/*
 * Immutable outcome of an authorization check, holding a flag and advice strings; the private
 * constructor means instances come only from the Failed factory or the shared Success instance.
 */
using System;
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Interfaces;

using GalviZa.Manager.Authorization;

namespace GalviZa.Manager.Api.Authorization;

public class AuthorizationResult : IAuthorizationResult
{
   public static IAuthorizationResult Failed(params string[] errors)
   {
      return new AuthorizationResult(false, errors);
   }

   #region "Instantance"

   private AuthorizationResult(bool isAuthorized, params string[] failureAdvice)
   {
      IsAuthorized = isAuthorized;
      FailureAdvice = failureAdvice ?? throw new ArgumentNullException(nameof(failureAdvice));
   }

   #endregion

   public bool IsAuthorized { get; }
   public IEnumerable<string> FailureAdvice { get; }
   /// <summary>
   /// One shared instance with an empty advice list, reused by every successful check.
   /// </summary>
   public static IAuthorizationResult Success { get; } = new AuthorizationResult(true, new string[] { });
}
