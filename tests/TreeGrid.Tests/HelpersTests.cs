/*
 * Tests the mouse helpers on a bare Border fed left-button events, plus the data grid that
 * swallows Enter and the FindAncestor extension. The double-click monitor is judged on the time
 * between presses, and the drag monitor on whether dragging was allowed and the press was held
 * long enough before release.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Xunit;
using Zaldalin.Solsavan.DataGridPlayList;

namespace Player.Tests.TreeGrid
{
    public class HelpersTests
    {
        private readonly Border _target = new Border();

        public HelpersTests()
        {
            Dispatcher.Current.Attach();
        }

        private void Press(bool down = true)
        {
            // Events arrive already marked Handled, so the monitors have to react to handled
            // events too.
            _target.RaiseMouseButton(true, down, new MouseButtonEventArgs { Handled = true });
        }

        [Fact]
        public void DoubleClickMonitorTellsASingleFromADoubleClick()
        {
            var clicks = new List<string>();
            var monitor = new DoubleClickMonitor { MonitorTarget = _target };
            monitor.OnSingleClick += (s, e) => clicks.Add("single");
            monitor.OnDoubleClick += (s, e) => clicks.Add("double");

            // Three quick presses give single, double, single, so a finished double click does not
            // pair with a third press; after the 400 ms wait the fourth press counts as a single
            // again.
            Press();
            Press();
            Press();
            Dispatcher.Current.Wait(TimeSpan.FromMilliseconds(400));
            Press();

            Assert.Equal(new[] { "single", "double", "single", "single" }, clicks);
        }

        [Fact]
        public void DragMonitorAllowsARowMoveOnlyForAnAllowedPressHeldPastADispatcherPass()
        {
            var events = new List<string>();
            var monitor = new DragMonitor { MonitorTarget = _target };
            monitor.RowMoveAllowed += (s, e) => events.Add("allowed");
            monitor.RowMoveForbidden += (s, e) => events.Add("forbidden");

            // Only the press held for 30 ms while dragging is allowed raises RowMoveAllowed, and
            // the other presses and releases account for the two forbidden events around it.
            Press();
            Dispatcher.Current.Wait(TimeSpan.FromMilliseconds(30));
            monitor.IsDragAllowed = true;
            Press();
            Press(false);
            Dispatcher.Current.Wait(TimeSpan.FromMilliseconds(30));
            Press();
            Dispatcher.Current.Wait(TimeSpan.FromMilliseconds(30));
            Press(false);

            Assert.Equal(new[] { "forbidden", "allowed", "forbidden" }, events);
        }

        [Fact]
        public void FindAncestorAndTheGridThatIgnoresEnter()
        {
            var grid = new CustomDataGrid();
            var panel = new StackPanel();
            panel.Children.Add(grid);
            var keys = new List<Key>();
            panel.KeyDown += (s, e) => keys.Add(e.Key);

            // CustomDataGrid swallows Enter so it never bubbles to the panel, while Down still
            // does.
            grid.RaiseKey(true, new KeyEventArgs(Key.Enter));
            grid.RaiseKey(true, new KeyEventArgs(Key.Down));

            Assert.Equal(new[] { Key.Down }, keys);
            // FindAncestor returns the nearest ancestor of the type, skips the element itself and
            // returns null when there is none.
            Assert.Same(panel, grid.FindAncestor<Panel>());
            Assert.Null(panel.FindAncestor<Panel>());
        }
    }
}
