/*
 * A templated control that reports progress through a retry period. It exposes elapsed seconds,
 * the current attempt number and the total number of attempts as read-only dependency properties
 * that its template can bind to. TimerStart resets these values, works out the attempt total from
 * the duration and interval, and starts two DispatcherTimers. One timer advances the elapsed time
 * every second and the other advances the attempt count every interval. Both keep running until
 * TimerStop is called.
 */
namespace Zaldalin.Solsavan.media.BasePlayer.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;

    /// <summary>
    /// Declares the two loader states the control template may define, both in one visual state
    /// group.
    /// </summary>
    [TemplateVisualState(Name = RetryMonitorVisualStates.RetryMonitorLoaderStates.Spins, GroupName = RetryMonitorVisualStates.GroupNames.RetryMonitorLoaderStates)]
    [TemplateVisualState(Name = RetryMonitorVisualStates.RetryMonitorLoaderStates.Still, GroupName = RetryMonitorVisualStates.GroupNames.RetryMonitorLoaderStates)]
    public class RetryMonitorElement : Control
    {
        private class RetryMonitorVisualStates
        {
            internal static class GroupNames
            {
                internal const string RetryMonitorLoaderStates = "RetryMonitorLoaderStates";
            }

            internal static class RetryMonitorLoaderStates
            {
                internal const string Still = "RetryMonitorLoaderStill";
                internal const string Spins = "RetryMonitorLoaderSpins";
            }
        }

        /// <summary>
        /// Each property has a public getter and a private setter, so only this control's own
        /// methods change the values that the template shows.
        /// </summary>
        public static readonly DependencyProperty RetryDurationProperty = DependencyProperty.Register("RetryDuration", typeof(TimeSpan), typeof(RetryMonitorElement), new PropertyMetadata(TimeSpan.Zero));
        public static readonly DependencyProperty RetryTimeLeftProperty = DependencyProperty.Register("RetryTimeLeft", typeof(TimeSpan), typeof(RetryMonitorElement), new PropertyMetadata(TimeSpan.Zero));
        public static readonly DependencyProperty RetryCountTotalProperty = DependencyProperty.Register("RetryCountTotal", typeof(int), typeof(RetryMonitorElement), new PropertyMetadata(0));
        public static readonly DependencyProperty RetryCountCurrentProperty = DependencyProperty.Register("RetryCountCurrent", typeof(int), typeof(RetryMonitorElement), new PropertyMetadata(0));

        private DispatcherTimer _secondsTimer;
        private DispatcherTimer _retriesCountTimer;

        /// <summary>
        /// Next elapsed-second value to publish. It starts at 1, so the first tick, one second
        /// after start, reports one second.
        /// </summary>
        private uint _seconds;

        public RetryMonitorElement()
        {
            DefaultStyleKey = typeof(RetryMonitorElement);

            _seconds = 1;
            _secondsTimer = new DispatcherTimer();
            _secondsTimer.Interval = new TimeSpan(0, 0, 1);
            _secondsTimer.Tick += (o, s) =>
            {
                // Post-increment publishes the current value and then advances it: tick 1 sets 1s,
                // tick 2 sets 2s. The value counts up as elapsed time, not down.
                RetryTimeLeft = TimeSpan.FromSeconds(_seconds++);
            };

            _retriesCountTimer = new DispatcherTimer();
            _retriesCountTimer.Tick += (o, s) =>
            {
                // The attempt count rises once per retry interval and is not capped at
                // RetryCountTotal here.
                RetryCountCurrent++;
            };
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Enters the spinning loader state once the template has been applied.
            this.GoToVisualState(RetryMonitorVisualStates.RetryMonitorLoaderStates.Spins);
        }

        public void TimerStop()
        {
            _secondsTimer.Stop();
            _retriesCountTimer.Stop();
        }

        public void TimerStart(TimeSpan retryDuration, TimeSpan retryInterval)
        {
            RetryDuration = retryDuration;
            // Resetting here lets a later TimerStart begin from zero elapsed time. Attempt 1 is
            // counted at once, before any interval tick.
            RetryTimeLeft = TimeSpan.Zero;
            RetryCountCurrent = 1;
            // Rounds up so a partial last interval counts as an attempt. For example, 30s / 7s =
            // 4.29, which becomes 5.
            RetryCountTotal = (int)Math.Ceiling(retryDuration.TotalSeconds / retryInterval.TotalSeconds);
            _seconds = 1;
            // The interval must be set before Start so that the first tick uses it.
            _retriesCountTimer.Interval = retryInterval;
            _retriesCountTimer.Start();
            _secondsTimer.Start();
        }

        public TimeSpan RetryDuration
        {
            get { return (TimeSpan)GetValue(RetryDurationProperty); }
            private set { SetValue(RetryDurationProperty, value); }
        }

        public TimeSpan RetryTimeLeft
        {
            get { return (TimeSpan)GetValue(RetryTimeLeftProperty); }
            private set { SetValue(RetryTimeLeftProperty, value); }
        }

        public int RetryCountTotal
        {
            get { return (int)GetValue(RetryCountTotalProperty); }
            private set { SetValue(RetryCountTotalProperty, value); }
        }

        public int RetryCountCurrent
        {
            get { return (int)GetValue(RetryCountCurrentProperty); }
            private set { SetValue(RetryCountCurrentProperty, value); }
        }
    }
}
