namespace Cydetra.Enforcer.PolicyModels
{
    /// <summary>
    /// The decision of a policy evaluation
    /// </summary>
    public enum PolicyOutcome
    {
        Permit,
        Deny,

        /// <summary>
        /// No rule of the policy applied to the request
        /// </summary>
        NotApplicable
    }
}
