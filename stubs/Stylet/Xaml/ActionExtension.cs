// Stand-in for Stylet's Action markup extension (Stylet is not served on NuGet): Command="{s:Action Name}"
// gives a command that calls the parameterless method Name of the element's DataContext.
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace Stylet.Xaml
{
    public class ActionExtension : MarkupExtension
    {
        public ActionExtension()
        {
        }

        public ActionExtension(string method)
        {
            Method = method;
        }

        [ConstructorArgument("method")]
        public string Method { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var target = (serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget)?.TargetObject;
            return new ActionCommand(target as FrameworkElement, Method);
        }

        private class ActionCommand : ICommand
        {
            private readonly FrameworkElement target;
            private readonly string method;

            public ActionCommand(FrameworkElement target, string method)
            {
                this.target = target;
                this.method = method;
            }

            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            /// <summary>
            /// Always executable here. Stylet reads a Can&lt;Method&gt; guard property and raises
            /// CanExecuteChanged when it changes.
            /// </summary>
            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter)
            {
                var model = target?.DataContext
                    ?? throw new InvalidOperationException($"No DataContext to call {method} on");
                var action = model.GetType().GetMethod(method, Type.EmptyTypes)
                    ?? throw new InvalidOperationException($"{model.GetType().FullName} has no method {method}()");
                action.Invoke(model, null);
            }
        }
    }
}
