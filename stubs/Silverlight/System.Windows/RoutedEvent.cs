// Stand-in for the Silverlight runtime (System.Windows): routed events that UIElement.AddHandler takes,
// so a handler can also hear events already marked handled.
using System.Collections.Generic;
using System.Windows.Input;

namespace System.Windows
{
    public sealed class RoutedEvent
    {
        internal RoutedEvent(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }
    }

    public abstract partial class UIElement
    {
        public static readonly RoutedEvent MouseLeftButtonDownEvent = new RoutedEvent("MouseLeftButtonDown");
        public static readonly RoutedEvent MouseLeftButtonUpEvent = new RoutedEvent("MouseLeftButtonUp");

        private List<Tuple<RoutedEvent, Delegate, bool>> _routedHandlers;

        /// <summary>
        /// Adds a handler; with handledEventsToo it is called even after another handler marked the event handled.
        /// </summary>
        public void AddHandler(RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
        {
            (_routedHandlers ?? (_routedHandlers = new List<Tuple<RoutedEvent, Delegate, bool>>())).Add(Tuple.Create(routedEvent, handler, handledEventsToo));
        }

        public void RemoveHandler(RoutedEvent routedEvent, Delegate handler)
        {
            _routedHandlers?.RemoveAll(h => h.Item1 == routedEvent && Equals(h.Item2, handler));
        }

        private void RaiseRoutedHandlers(RoutedEvent routedEvent, MouseButtonEventArgs e)
        {
            if (_routedHandlers == null || routedEvent == null)
            {
                return;
            }
            foreach (var h in _routedHandlers.ToArray())
            {
                if (h.Item1 == routedEvent && (!e.Handled || h.Item3))
                {
                    ((MouseButtonEventHandler)h.Item2)(this, e);
                }
            }
        }
    }
}
