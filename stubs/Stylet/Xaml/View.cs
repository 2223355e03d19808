// Stand-in for Stylet's View.Model attached property and view locator (Stylet is not served on NuGet).
// A view model's view is the type named like it with "ViewModel" turned into "View", in the view
// model's assembly (BootstrapperUI.ViewModel.MainViewModel -> BootstrapperUI.View.MainView). The view is
// made, its XAML loaded (InitializeComponent), its DataContext set to the model, and attached to the
// model. View.Model on a ContentControl shows the view of the model it is bound to.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Stylet.Xaml
{
    public static class View
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static object GetModel(DependencyObject target) => target.GetValue(ModelProperty);

        public static void SetModel(DependencyObject target, object value) => target.SetValue(ModelProperty, value);

        private static void OnModelChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (target is ContentControl host)
            {
                host.Content = e.NewValue == null ? null : CreateViewForModel(e.NewValue);
            }
        }

        public static UIElement CreateViewForModel(object model)
        {
            var modelType = model.GetType();
            var viewName = modelType.FullName.Replace("ViewModel", "View");
            var viewType = modelType.Assembly.GetType(viewName)
                ?? throw new InvalidOperationException($"No view {viewName} for {modelType.FullName}");

            var view = (UIElement)Activator.CreateInstance(viewType);
            (view as IComponentConnector)?.InitializeComponent();
            if (view is FrameworkElement element)
            {
                element.DataContext = model;
            }

            (model as IScreen)?.AttachView(view);
            return view;
        }
    }
}
