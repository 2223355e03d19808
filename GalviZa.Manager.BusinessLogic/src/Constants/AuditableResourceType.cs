/*
 * Lists the resource type names that audit records can carry, with one static readonly string per
 * kind whose value equals its field name. Because these are readonly fields and not constants,
 * they cannot appear in switch case labels or attribute arguments. Comparisons against them happen
 * at runtime on the string value.
 */
namespace GalviZa.Manager.BusinessLogic.Constants;

public class AuditableResourceType
{
    public static readonly string ClaimType = "ClaimType";
    public static readonly string User = "User";
    public static readonly string AuditEvent = "AuditEvent";
    public static readonly string AccessPolicy = "AccessPolicy";
    public static readonly string Client = "Client";
    public static readonly string Scope = "Scope";
    public static readonly string Role = "Role";
    public static readonly string Unknown = "Unknown";
    public static readonly string Import = "Import";
    public static readonly string SigningKey = "SigningKey";
    public static readonly string WebhookConfiguration = "WebhookConfiguration";
    public static readonly string StarterModeConsent = "StarterModeConsent";
    public static readonly string ProtectedResource = "ProtectedResource";
    public static readonly string IdentityResource = "IdentityResource";
    public static readonly string RelyingParty = "RelyingParty";
    public static readonly string ServerSideSession = "ServerSideSession";
    public static readonly string DynamicAuthentication = "DynamicAuthentication";
    public static readonly string Api = "Api";
    public static readonly string ComplianceRuleSet = "ComplianceRuleSet";
}
