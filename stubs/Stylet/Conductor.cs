// Stand-in for Stylet's Conductor<T>.StackNavigation (Stylet is not served on NuGet): a conductor that
// shows one screen (ActiveItem) and keeps the screens before it on a stack. ActivateItem pushes the
// active screen and shows the new one (setting ActiveItem does the same, as in Stylet); GoBack drops
// and disposes the active screen and shows the one below it, without going through ActivateItem.
using System;
using System.Collections.Generic;

namespace Stylet
{
    public class Conductor<T> where T : class
    {
        public class StackNavigation : Screen
        {
            private readonly List<T> history = new List<T>();
            private T activeItem;

            public T ActiveItem
            {
                get => activeItem;
                set => ActivateItem(value);
            }

            public virtual void ActivateItem(T item)
            {
                if (item == null || ReferenceEquals(item, activeItem))
                {
                    return;
                }

                if (activeItem != null)
                {
                    history.Add(activeItem);
                }

                ChangeActiveItem(item);
            }

            public void GoBack()
            {
                if (history.Count == 0)
                {
                    return;
                }

                var previous = history[history.Count - 1];
                history.RemoveAt(history.Count - 1);
                (activeItem as IDisposable)?.Dispose();
                ChangeActiveItem(previous);
            }

            private void ChangeActiveItem(T item)
            {
                if (item is IScreen screen)
                {
                    screen.Parent = this;
                }

                activeItem = item;
                NotifyOfPropertyChange(nameof(ActiveItem));
            }
        }
    }
}
