/*
 * Names the categories of imported configuration in which a conflict can be reported. They are
 * mutable static fields rather than constants, so an assignment anywhere changes the value that
 * every reader sees.
 */
namespace GalviZa.Manager.BusinessLogic.Constants;

public static class ImportResourceConflictConstants
{
    public static string ClaimTypes = "ClaimTypes";
    public static string IdentityResources = "IdentityResources";
    public static string ProtectedResources = "ProtectedResources";
    public static string Client = "Client";
    public static string Properties = "Properties";
    public static string Claims = "Claims";
    public static string ClaimMappings = "ClaimMappings";
    public static string Scopes = "Scopes";
    public static string RelyingParty = "RelyingParty";
    public static string ServiceProvider = "ServiceProvider";
    public static string Endpoint = "Endpoint";
    public static string Secrets = "Secrets";
    public static string Certificates = "Certificates";
}
