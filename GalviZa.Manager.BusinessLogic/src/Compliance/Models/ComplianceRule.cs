/*
 * Describes one compliance rule: its id, level, reason and link are serialised to JSON, while its
 * two predicates over an evaluation context are skipped.
 */
using System.Text.Json.Serialization;

namespace GalviZa.Manager.BusinessLogic.Compliance.Models
{
	public record ComplianceRule<TClient>
	{
		/// <summary>
		/// Defaults to applying in every context; setting null through init replaces that default.
		/// </summary>
		private Func<ComplianceRuleEvaluationContext<TClient>, bool>? isApplicable = _ => true;

		public required string RuleId { get; init; }
		public required ComplianceResultLevel ResultLevel { get; init; }
		public required string Reason { get; init; }
		public string? LearnMoreUrl { get; init; }

		[JsonIgnore]
		public Func<ComplianceRuleEvaluationContext<TClient>, bool>? IsApplicable
		{
			get => isApplicable;
			init => isApplicable = value;
		}

		[JsonIgnore]
		public required Func<ComplianceRuleEvaluationContext<TClient>, bool>? MeetsRequirement { get; init; }
	}
}
