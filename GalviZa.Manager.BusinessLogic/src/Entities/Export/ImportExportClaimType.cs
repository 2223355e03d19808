namespace GalviZa.Manager.BusinessLogic.Entities.Export
{
    /// <summary>
    /// A claim type as exported and imported; ValueType is the claim value type's number.
    /// </summary>
    public class ImportExportClaimType
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Required { get; set; }
        public bool Reserved { get; set; }
        public bool UserEditable { get; set; }
        public string Rule { get; set; }
        public string RuleValidationFailureDescription { get; set; }
        public int ValueType { get; set; }
    }
}
