/*
 * Bundles the rule being evaluated with the client and its grouping.
 */
namespace GalviZa.Manager.BusinessLogic.Compliance.Models
{
	public sealed record ComplianceRuleEvaluationContext<TClient>(
		ComplianceRule<TClient> Rule,
		ClientTypeGrouping ClientTypeGrouping,
		TClient Client
	);
}
