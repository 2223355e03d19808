using Cydetra.Enforcer.PEP.OutcomeActionHandlers;

namespace Cydetra.Enforcer.Services.DataMasking
{
    /// <summary>
    /// Creates a masking handler for one evaluation
    /// </summary>
    public interface IMaskingOutcomeActionHandlerCreator
    {
        MaskingOutcomeActionHandler Create();
    }

    public class MaskingOutcomeActionHandlerCreator : IMaskingOutcomeActionHandlerCreator
    {
        public MaskingOutcomeActionHandler Create() => new MaskingOutcomeActionHandler();
    }
}
