/*
 * Turns left-button presses on a target element into row-move notifications. When IsDragAllowed is
 * set, a press starts a zero-interval dispatcher timer, and its tick raises RowMoveAllowed. A
 * release raises RowMoveForbidden and stops any pending timer, so a release that comes before the
 * tick cancels the allowed notification.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;

namespace Zaldalin.Solsavan.DataGridPlayList
{
    public class DragMonitor
    {
        private readonly DispatcherTimer _dragMonitorTimer;
        private UIElement _target;

        public event EventHandler RowMoveAllowed;
        public event EventHandler RowMoveForbidden;
        public bool IsDragAllowed;
        public object MonitorTarget
        {
            get { return _target; }
            set
            {
                _target = (UIElement) value;

                // Removing first keeps a repeated assignment of the same element from registering
                // each handler twice.
                _target.RemoveHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(_target_MouseLeftButtonDown));
                _target.RemoveHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(_target_MouseLeftButtonUp));
                // Passing true still delivers button events that a child control has already
                // marked handled.
                _target.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(_target_MouseLeftButtonDown), true);
                _target.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(_target_MouseLeftButtonUp), true);
            }
        }

        public DragMonitor()
        {
            _dragMonitorTimer = new DispatcherTimer();
            // A zero interval lets the tick run as soon as the dispatcher reaches it, after the
            // press handler returns.
            _dragMonitorTimer.Interval = TimeSpan.FromMilliseconds(0);
            _dragMonitorTimer.Tick += _dragMonitorTimer_Tick;
        }

        private void _dragMonitorTimer_Tick(object sender, EventArgs e)
        {
            // Stopping here makes each press produce at most one RowMoveAllowed.
            if (_dragMonitorTimer.IsEnabled)
                _dragMonitorTimer.Stop();

            RowMoveAllowed.IfNotNull(i => i(this, EventArgs.Empty));
        }

        private void _target_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsDragAllowed)
            {
                if (_dragMonitorTimer.IsEnabled)
                    _dragMonitorTimer.Stop();

                _dragMonitorTimer.Start();
            }
        }

        private void _target_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            RowMoveForbidden.IfNotNull(i => i(this, EventArgs.Empty));

            if (_dragMonitorTimer.IsEnabled)
                _dragMonitorTimer.Stop();
        }
    }
}
