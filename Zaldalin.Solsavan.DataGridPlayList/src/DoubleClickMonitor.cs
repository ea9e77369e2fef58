using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;

namespace Zaldalin.Solsavan.DataGridPlayList
{
    /// <summary>
    /// Class responsible for monitoring when mouse double click occurrs in a datagrid, since this event is not
    /// inbuilt in silverlight toolkit. Draws from a video in msdn blog. 
    /// </summary>
    public class DoubleClickMonitor
    {
        public event MouseEventHandler OnDoubleClick;
        public event MouseEventHandler OnSingleClick;

        /// <summary>
        /// holds a DispatcherTimer that will say how much time between two mouse clilcks will be considered as a double
        /// click.
        /// </summary>
        private readonly DispatcherTimer _timer;

        /// <summary>
        /// holds a reference for the UIElement the user wants to monitorTarget. The click events of
        /// this UiElement will be monitored, and thus, trigger the double_click or single_click event.
        /// </summary>
        private UIElement _target;

        /// <summary>
        /// this flag will say for the _target_MouseLeftButtonDown method if the first mouse click of two possibilities
        /// for a doble click has already happend, and thus, the next mouse click will be considered a double click event.
        /// </summary>
        private bool _doMonitorClick;

        /// <summary>
        /// Gets or sets the Ui element which will be monitored for the double click . it also adds an mouseLeftButtonDown
        /// event listener for monitoring the mouse clicks in the element.
        /// </summary>
        public Object MonitorTarget
        {
            get { return _target; }
            set
            {
                // The cast throws for values that are not a UIElement, and a null value fails on
                // the next call.
                _target = (UIElement) value;
                // Removing first keeps the handler from being attached twice when the same element
                // is assigned again; an element assigned earlier keeps its handler.
                _target.RemoveHandler(UIElement.MouseLeftButtonDownEvent,
                                      new MouseButtonEventHandler(_target_MouseLeftButtonDown));
                // Passing true registers the handler for events already marked handled, since the
                // grid's cells may mark MouseLeftButtonDown handled before it reaches the target.
                _target.AddHandler(UIElement.MouseLeftButtonDownEvent,
                                   new MouseButtonEventHandler(_target_MouseLeftButtonDown), true);
            }
        }

        public DoubleClickMonitor()
        {
            _timer = new DispatcherTimer();
            // Two clicks count as a double click only when the second comes within 300
            // milliseconds of the first.
            _timer.Interval = TimeSpan.FromMilliseconds(300);
            _timer.Tick += _timer_Tick;
        }

        /// <summary>
        /// Ends the window: the timer stops until the next first click.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            _timer.Stop();
            _doMonitorClick = false;
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the _target control.
        /// </summary>
        private void _target_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            /*To explain the logic for the method:
              For a double click event, we need to monitorTarget two mouse click events that happens one after
              another.
              Otherwise, the mouse click event will be considered a single event.
            */
            if (!_doMonitorClick)
            {
                /*If the monitoring mouse click flag ( _doMonitorClick) is set to false, its because there is currently
                  no Mouse Click Event being monitored. The the program will record the event information on the 
                  MouseLeftButtonDownEvent and set the flag to true */
                if (_timer.IsEnabled)
                    _timer.Stop();
                // The window restarts from this click, so a new first click always gets a full 300
                // milliseconds.
                _timer.Start();
                _doMonitorClick = true;
                /*The method also will call the single Mouse Click event that could be attached to the object. 
                  It is called on every first click, also when a second click follows.
                 */
                OnSingleClick.IfNotNull(i => i(this, e));
            }
            else
            {
                /*If the second mouse click occurred, that means we have a double click event. The flag that monitorTarget the 
                    mouse first click in time is reset and then the double click event gets called through the event
                    defined in the Double Click event.
                 */
                _timer.Stop();
                // Clearing the flag makes a third quick click start a new pair instead of raising
                // a second double click.
                _doMonitorClick = false;
                OnDoubleClick.IfNotNull(i => i(this, e));
            }
        }
    }
}
