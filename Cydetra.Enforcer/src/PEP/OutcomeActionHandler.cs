using Cydetra.Enforcer.PolicyModels;

namespace Cydetra.Enforcer.PEP
{
    /// <summary>
    /// Carries out obligations and advice of a decision. The enforcement point offers each one to its
    /// handlers until one takes it.
    /// </summary>
    public abstract class OutcomeActionHandler
    {
        /// <summary>
        /// Carries out the action if this handler knows it
        /// </summary>
        /// <returns>true when the action was carried out</returns>
        public abstract bool Handle(PolicyEvaluationAction action);
    }
}
