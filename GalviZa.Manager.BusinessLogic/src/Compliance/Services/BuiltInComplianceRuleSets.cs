namespace GalviZa.Manager.BusinessLogic.Compliance.Services
{
    /// <summary>
    /// Well-known built-in rule set identifiers and the default rule set version.
    /// </summary>
    public static class BuiltInComplianceRuleSets
    {
        public const string NoneId = "none";

        public const string OAuth21Id = "oauth-2.1";

        public const string Fapi20Id = "fapi-2.0";

        /// <summary>
        /// Alias of OAuth21Id. As a const, its value is copied into callers at compile time, so
        /// changing it needs callers rebuilt.
        /// </summary>
        public const string DefaultId = OAuth21Id;

        public const string DefaultVersion = "1.0";
    }
}
