/*
 * Records the server default, client and effective rule set selections.
 */
namespace GalviZa.Manager.BusinessLogic.Compliance.Models
{
	public record RuleSetSelectionState
	{
		public RuleSetRef? ServerDefaultSelection { get; init; }

		public RuleSetRef? ClientSelection { get; init; }

		public RuleSetRef? EffectiveSelection { get; init; }

		public bool HasUnavailableSelection { get; init; }

		/// <summary>
		/// Disabled only when nothing is effective and no chosen set was unavailable.
		/// </summary>
		public bool IsValidationDisabled => EffectiveSelection is null && !HasUnavailableSelection;
	}
}
