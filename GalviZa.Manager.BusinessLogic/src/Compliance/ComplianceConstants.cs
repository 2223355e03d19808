namespace GalviZa.Manager.BusinessLogic.Compliance
{
    /// <summary>
    /// Well-known key literals for per-client compliance rule set selection.
    /// </summary>
    public static class ComplianceConstants
    {
        /// <summary>
        /// Id and version sit under separate keys. Changing either literal stops it matching values
        /// written under the old key.
        /// </summary>
        public const string RuleSetIdKey = "urn:com:renvirex:application:property:compliance:ruleSetId";
        public const string RuleSetVersionKey = "urn:com:renvirex:application:property:compliance:ruleSetVersion";
    }
}
