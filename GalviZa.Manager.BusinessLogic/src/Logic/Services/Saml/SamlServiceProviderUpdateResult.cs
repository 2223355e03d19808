/*
 * Outcome of a service provider update, holding the provider both before and after the change.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Services.Saml
{
    public class SamlServiceProviderUpdateResult
    {
        public ISamlServiceProvider Previous { get; }
        public ISamlServiceProvider Current { get; }

        public SamlServiceProviderUpdateResult(ISamlServiceProvider previous, ISamlServiceProvider current)
        {
            Previous = previous;
            Current = current;
        }
    }
}
