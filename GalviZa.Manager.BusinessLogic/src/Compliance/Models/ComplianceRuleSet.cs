/*
 * Describes a compliance rule set's identity, version, display text and specification link.
 */
namespace GalviZa.Manager.BusinessLogic.Compliance.Models
{
	public record ComplianceRuleSet
	{
		public required string RuleSetId { get; init; }
		public required string Version { get; init; }
		public required string DisplayName { get; init; }
		public required string Summary { get; init; }
		public string? SpecificationLink { get; init; }
		/// <summary>
		/// Not required, so it stays default(DateTime) when not set.
		/// </summary>
		public DateTime LastUpdatedUtc { get; init; }
	}
}
