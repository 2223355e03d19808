// Stand-in for Stylet's ApplicationLoader (Stylet is not served on NuGet): the application's resource
// dictionary that starts the bootstrapper it is given with the current WPF application.
using System.Windows;

namespace Stylet.Xaml
{
    public class ApplicationLoader : ResourceDictionary
    {
        private IBootstrapper bootstrapper;

        public IBootstrapper Bootstrapper
        {
            get => bootstrapper;
            set
            {
                bootstrapper = value;
                bootstrapper.Setup(Application.Current);
            }
        }
    }
}
