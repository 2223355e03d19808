/*
 * Outcome levels a compliance rule can report for a client.
 */
namespace GalviZa.Manager.BusinessLogic.Compliance.Models
{
    public enum ComplianceResultLevel
    {
        NonCompliant,
        Recommendation,
        Compliant,
        NotApplicable,
        ConfigurationError
    }
}
