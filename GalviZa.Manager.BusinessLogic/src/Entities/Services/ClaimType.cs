using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.Services
{
    /// <summary>
    /// A claim type that users may hold: its value type, validation rule and allowed values.
    /// Identified for authorization by Name.
    /// </summary>
    public class ClaimType : IAuthorizationResource
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool Required { get; set; }
        public bool Reserved { get; set; }
        public string ValueType { get; set; }
        public string Rule { get; set; }
        public string RuleValidationFailureDescription { get; set; }
        public bool UserEditable { get; set; }
        /// <summary>
        /// Starts empty rather than null, so ToDto passes null allowed values only if this list has
        /// been set to null.
        /// </summary>
        public List<string> AllowedValues { get; set; } = new List<string>();

        public string ResourceType => AuthorizationResourceTypes.ClaimType;
        /// <summary>
        /// Authorization identifies a claim type by Name, not Id, so renaming a claim type changes
        /// its identifier.
        /// </summary>
        public string ResourceIdentifier => Name;

        public ClaimTypeDto ToDto() => Fill(new ClaimTypeDto(), AllowedValues);

        /// <summary>
        /// The list form: allowed values stay null.
        /// </summary>
        public ClaimTypeLightweightDto ToLightweightDto() => Fill(new ClaimTypeLightweightDto(), null);

        /// <summary>
        /// The constraint means ClaimTypeLightweightDto derives from ClaimTypeDto. Both DTOs are
        /// filled here, so a field added once reaches both.
        /// </summary>
        private T Fill<T>(T dto, List<string> allowedValues) where T : ClaimTypeDto
        {
            dto.Id = Id;
            dto.Name = Name;
            dto.DisplayName = DisplayName;
            dto.Description = Description;
            dto.Required = Required;
            dto.Reserved = Reserved;
            dto.ValueType = ValueType;
            dto.Rule = Rule;
            dto.RuleValidationFailureDescription = RuleValidationFailureDescription;
            dto.UserEditable = UserEditable;
            dto.AllowedValues = allowedValues;
            return dto;
        }
    }
}
