/*
 * Supplies the current HTTP user's claims as access-subject attributes. Each claim type is read as
 * an attribute of the same name, and its values are converted to the requested type. A claim's
 * sensitivity comes from built-in name lists, which are extended from options and then adjusted by
 * the option lists. Names in neither list are Unknown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Cydetra.Enforcer.PDP;
using Cydetra.Enforcer.PIP;
using Cydetra.Enforcer.PolicyModels;
using Cydetra.Enforcer.Services.Logging;

namespace Cydetra.Enforcer.AspNetCore.PIP
{
 public partial class ClaimsAttributeValueProvider : AttributeValueProvider, IBulkAttributeValueProvider
 {
  private readonly ClaimsPrincipal user;

  private readonly List<string> sensitiveClaims = new List<string>
  {
   "nonce",
   "azp",
   "at_hash",
   "c_hash",
   "client_id"
  };

  private readonly List<string> nonSensitiveClaims = new List<string>
  {
   "scope",
   "iss",
   "aud",
   "exp",
   "iat",
   "auth_time",
   "acr",
   "amr",
   "email_verified",
   "zoneinfo",
   "locale",
   "phone_number_verified",
   "updated_at",
   "sub_jwk",
   "at_use_nbr"
  };

  protected override IEnumerable<string> SupportedCategories { get; } = new[] { "urn:oasis:names:tc:xacml:1.0:subject-category:access-subject" };

  public ClaimsAttributeValueProvider(IHttpContextAccessor contextAccessor, IOptions<ClaimsAttributeProviderOptions> options)
  {
   if (contextAccessor == null) throw new ArgumentNullException(nameof(contextAccessor));
   if (options == null) throw new ArgumentNullException(nameof(options));
   // The user is captured once, at construction. With no HttpContext it stays null, and every
   // lookup returns empty.
   user = contextAccessor.HttpContext?.User;

   // An option list left unset counts as empty.
   var optionSensitiveClaims = options.Value.SensitiveClaims ?? Enumerable.Empty<string>();
   var optionNonSensitiveClaims = options.Value.NonSensitiveClaims ?? Enumerable.Empty<string>();

   sensitiveClaims.AddRange(optionSensitiveClaims);
   nonSensitiveClaims.AddRange(optionNonSensitiveClaims);

   // These run after both lists are extended, with the option lists and then the PII list.
   RemoveNonSensitiveNowMarkedAsSensitive(optionSensitiveClaims);
   RemoveSensitiveNowMarkedAsNonSensitive(optionNonSensitiveClaims);
   RemoveClaimsNowMarkedAsPII(options.Value.PIIClaims ?? Enumerable.Empty<string>());
  }

  protected override ValueTask<AttributeValueResult<T>> GetSupportedValue<T>(PolicyAttribute attribute, IAttributeResolver attributeResolver, IEnforcerLogger evaluationLogger, CancellationToken ct)
  {
   ct.ThrowIfCancellationRequested();

   // An unauthenticated user yields no claim values, even if claims are present.
   if (this.user == null || !user.Identity.IsAuthenticated) return new ValueTask<AttributeValueResult<T>>(AttributeValueResult<T>.CacheableEmpty);
   // The claim type must equal the attribute name exactly. Several claims of one type produce
   // several values.
   var claims = this.user.FindAll(c => c.Type == attribute.Name);

   AttributeValueResult<T> result = null;
   if (claims.Any()) {
    var sensitivity = GetClaimSensitivity(attribute.Name);
    // Each claim string is converted with Convert.ChangeType, so "42" requested as int gives 42.
    // Text that does not parse throws.
    result = new AttributeValueResult<T>(claims.Select(c => (T)Convert.ChangeType(c.Value, typeof(T))).ToArray(), true, sensitivity);
   } else
   {
    result = AttributeValueResult<T>.CacheableEmpty;
   }

   return new ValueTask<AttributeValueResult<T>>(result);
  }

  private PolicyAttributeSensitivity GetClaimSensitivity(string claimName)
  {
   var result = PolicyAttributeSensitivity.Unknown;
   // The sensitive list is checked first, so a name in both lists is treated as Sensitive.
   if (sensitiveClaims.Contains(claimName))
   {
    result = PolicyAttributeSensitivity.Sensitive;
   } else if (nonSensitiveClaims.Contains(claimName))
   {
    result = PolicyAttributeSensitivity.NonSensitive;
   }
   return result;
  }

  public async ValueTask<IEnumerable<AttributeValuesItem>> GetAllAttributes(IAttributeResolver attributeResolver, IEnforcerLogger evaluationLogger, CancellationToken ct)
  {
   ct.ThrowIfCancellationRequested();

   // A null user gives no claim types. An unauthenticated user still lists its claim types, each
   // with empty values from GetSupportedValue.
   var distinctClaimTypes = this.user?.Claims.Select(c => c.Type).Distinct().ToArray() ?? Array.Empty<string>();
   var result = new List<AttributeValuesItem>(distinctClaimTypes.Length);

   foreach (var type in distinctClaimTypes)
   {
    // Bulk reads always request string values, so no conversion can fail here.
    var attr = new PolicyAttribute(type, PolicyValueType.String, "urn:oasis:names:tc:xacml:1.0:subject-category:access-subject");
    var attrValue = await GetSupportedValue<string>(attr, attributeResolver, evaluationLogger, ct);
    result.Add(new AttributeValuesItem(attr, attrValue.Values, GetClaimSensitivity(type)));
   }

   return result;
  }
 }

 /// <summary>
 /// Each list may be left null; the provider treats a null list as empty.
 /// </summary>
 public class ClaimsAttributeProviderOptions
 {
  public IEnumerable<string> PIIClaims { get; set; }
  public IEnumerable<string> SensitiveClaims { get; set; }
  public IEnumerable<string> NonSensitiveClaims { get; set; }
 }
}
