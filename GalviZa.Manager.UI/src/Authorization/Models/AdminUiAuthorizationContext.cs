/*
 * Attribute bag handed to the policy engine for admin UI checks. The base type carries the
 * resource type and action. Each property here is exposed to policies under the XACML category and
 * attribute name given in its attribute.
 */
using Cydetra.Enforcer.PIP;

namespace GalviZa.Manager.Authorization.Models
{
    public class AdminUiAuthorizationContext : AuthorizationContext<AdminUiAuthorizationContext>
    {
        public AdminUiAuthorizationContext(string resourceType, string action) : base(resourceType, action)
        {
        }

        [PolicyAttributeValue("urn:oasis:names:tc:xacml:1.0:subject-category:access-subject", "ResourceSubject")]
        public string ResourceSubject { get; set; }
        /// <summary>
        /// The enforcer handler sets ClaimType and ClaimValue when building applyClaim checks; for
        /// its other actions they stay null.
        /// </summary>
        [PolicyAttributeValue("urn:oasis:names:tc:xacml:3.0:attribute-category:resource", "ClaimType")]
        public string ClaimType { get; set; }
        [PolicyAttributeValue("urn:oasis:names:tc:xacml:3.0:attribute-category:resource", "ClaimValue")]
        public string ClaimValue { get; set; }
    }
}
