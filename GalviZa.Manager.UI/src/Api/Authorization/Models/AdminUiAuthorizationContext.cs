/*
 * Carries one access request to the policy engine: the base receives the resource type and action,
 * and each property is exposed as a named policy attribute under the category given in its
 * attribute.
 */
using Cydetra.Enforcer.PIP;

namespace GalviZa.Manager.Api.Authorization.Models;

public class AdminUiAuthorizationContext : AuthorizationContext<AdminUiAuthorizationContext>
{
   public AdminUiAuthorizationContext(string resourceType, string action) : base(resourceType, action, null)
   {
   }

   [PolicyAttributeValue("urn:oasis:names:tc:xacml:1.0:subject-category:access-subject", "ResourceSubject")]
   public string ResourceSubject { get; set; }

   [PolicyAttributeValue("urn:oasis:names:tc:xacml:3.0:attribute-category:resource", "ClaimType")]
   public string ClaimType { get; set; }

   [PolicyAttributeValue("urn:oasis:names:tc:xacml:3.0:attribute-category:resource", "ClaimValue")]
   public string ClaimValue { get; set; }
}
