// Stand-in for Stylet's screens (Stylet, the MVVM framework of the installer's UI, BootstrapperUI, is not served on
// NuGet): IScreen, Screen and the IHandle marker, with only the members BootstrapperUI calls. A screen knows its
// conductor (Parent) and its view (View, attached by Stylet.Xaml.View when the view is made); OnViewLoaded
// runs once, when the view has loaded. RequestClose closes the window that shows the screen (the root
// screen's view is its window).
using System.Windows;

namespace Stylet
{
    public interface IScreen
    {
        UIElement View { get; }

        object Parent { get; set; }

        void AttachView(UIElement view);
    }

    /// <summary>
    /// Marker of a class that handles events (Stylet's event aggregator; BootstrapperUI publishes none).
    /// </summary>
    public interface IHandle
    {
    }

    public class Screen : PropertyChangedBase, IScreen
    {
        public UIElement View { get; private set; }

        public object Parent { get; set; }

        public virtual void AttachView(UIElement view)
        {
            View = view;
            if (view is FrameworkElement element)
            {
                RoutedEventHandler loaded = null;
                loaded = (sender, e) =>
                {
                    element.Loaded -= loaded;
                    OnViewLoaded();
                };
                element.Loaded += loaded;
            }
        }

        protected virtual void OnViewLoaded()
        {
        }

        public virtual void RequestClose()
        {
            (View as Window)?.Close();
        }
    }
}
