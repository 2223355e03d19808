using System.Collections.Generic;
using System.Linq;

namespace Cydetra.Enforcer.AspNetCore.PIP
{
 /// <summary>
 /// Keeps the two claim lists apart when options move a claim from one to the other, or declare it PII.
 /// </summary>
 public partial class ClaimsAttributeValueProvider
 {
  private void RemoveNonSensitiveNowMarkedAsSensitive(IEnumerable<string> claims)
  {
   nonSensitiveClaims.RemoveAll(c => claims.Contains(c));
  }

  private void RemoveSensitiveNowMarkedAsNonSensitive(IEnumerable<string> claims)
  {
   sensitiveClaims.RemoveAll(c => claims.Contains(c));
  }

  private void RemoveClaimsNowMarkedAsPII(IEnumerable<string> claims)
  {
   sensitiveClaims.RemoveAll(c => claims.Contains(c));
   nonSensitiveClaims.RemoveAll(c => claims.Contains(c));
  }
 }
}
