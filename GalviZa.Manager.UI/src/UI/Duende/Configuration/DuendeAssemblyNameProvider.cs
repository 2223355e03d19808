/*
 * Declares a provider that takes all its behaviour from the shared assembly-name base, with itself
 * as the type argument.
 */
using GalviZa.Manager.UI.Configurations;

namespace GalviZa.Manager.UI.Duende.Configuration
{
    public class DuendeAssemblyNameProvider : SharedAssemblyNameProvider<DuendeAssemblyNameProvider>
    {
        public DuendeAssemblyNameProvider()
        {
        }
    }
}
