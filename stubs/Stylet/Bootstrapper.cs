// Stand-in for Stylet's Bootstrapper<TRootViewModel> (Stylet is not served on NuGet): when the WPF
// application starts, it makes the root view model (parameterless constructor) and its window (found
// as Stylet.Xaml.View finds every view), shows the window, then calls OnLaunch.
using System;
using System.Windows;

namespace Stylet
{
    public interface IBootstrapper
    {
        void Setup(Application application);
    }

    public abstract class Bootstrapper<TRootViewModel> : IBootstrapper where TRootViewModel : class
    {
        private TRootViewModel rootViewModel;

        protected virtual TRootViewModel RootViewModel => rootViewModel ?? (rootViewModel = Activator.CreateInstance<TRootViewModel>());

        public void Setup(Application application)
        {
            application.Startup += (sender, e) => Start();
        }

        protected virtual void Start()
        {
            var window = (Window)Xaml.View.CreateViewForModel(RootViewModel);
            window.Show();
            OnLaunch();
        }

        protected virtual void OnLaunch()
        {
        }
    }
}
