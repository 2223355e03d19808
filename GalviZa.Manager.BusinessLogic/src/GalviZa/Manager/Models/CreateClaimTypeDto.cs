using System.Collections.Generic;

namespace GalviZa.Manager.Models
{
    /// <summary>
    /// Input for creating a claim type.
    /// </summary>
    public class CreateClaimTypeDto
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Required and UserEditable default to false when a request leaves them out; AllowedValues
        /// is then null.
        /// </summary>
        public bool Required { get; set; }
        public string ValueType { get; set; }
        public string Rule { get; set; }
        public string RuleValidationFailureDescription { get; set; }
        public bool UserEditable { get; set; }
        public List<string> AllowedValues { get; set; }
    }
}
