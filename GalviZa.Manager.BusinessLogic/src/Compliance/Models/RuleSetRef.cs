/*
 * Identifies a rule set by id and version.
 */
namespace GalviZa.Manager.BusinessLogic.Compliance.Models
{
	public record RuleSetRef(
		string RuleSetId,
		string Version
	)
	{
		public static RuleSetRef? CreateIfComplete(string? ruleSetId, string? version)
		{
			// A null, empty or whitespace-only part yields null instead of a partial reference.
			if (string.IsNullOrWhiteSpace(ruleSetId) || string.IsNullOrWhiteSpace(version))
			{
				return null;
			}

			return new RuleSetRef(ruleSetId, version);
		}
	}
}
