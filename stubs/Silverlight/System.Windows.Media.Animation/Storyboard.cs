// Stand-in for the Silverlight runtime (System.Windows.Media.Animation): timelines and storyboards.
// Nothing is animated: Begin completes at once, giving each animated property its final value (unless
// FillBehavior is Stop) and raising Completed on the dispatcher; a storyboard that repeats forever
// stays active and changes nothing. Stop puts the values back.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Threading;

namespace System.Windows.Media.Animation
{
    public enum FillBehavior
    {
        HoldEnd,
        Stop
    }

    public enum ClockState
    {
        Active,
        Filling,
        Stopped
    }

    public struct RepeatBehavior
    {
        private readonly int _kind;

        public RepeatBehavior(double count)
        {
            _kind = 1;
            Count = count;
            Duration = TimeSpan.Zero;
        }

        public RepeatBehavior(TimeSpan duration)
        {
            _kind = 2;
            Count = 0;
            Duration = duration;
        }

        private RepeatBehavior(int kind)
        {
            _kind = kind;
            Count = 0;
            Duration = TimeSpan.Zero;
        }

        public static RepeatBehavior Forever
        {
            get { return new RepeatBehavior(3); }
        }

        public double Count { get; private set; }
        public TimeSpan Duration { get; private set; }

        public bool HasCount
        {
            get { return _kind == 1; }
        }

        public bool HasDuration
        {
            get { return _kind == 2; }
        }

        internal bool IsForever
        {
            get { return _kind == 3; }
        }

        public static bool operator ==(RepeatBehavior a, RepeatBehavior b)
        {
            return a._kind == b._kind && a.Count == b.Count && a.Duration == b.Duration;
        }

        public static bool operator !=(RepeatBehavior a, RepeatBehavior b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is RepeatBehavior other && this == other;
        }

        public override int GetHashCode()
        {
            return _kind ^ Count.GetHashCode() ^ Duration.GetHashCode();
        }

        public override string ToString()
        {
            return IsForever ? "Forever" : HasCount ? Count + "x" : HasDuration ? Duration.ToString() : string.Empty;
        }
    }

    public struct KeyTime
    {
        public KeyTime(TimeSpan timeSpan)
        {
            TimeSpan = timeSpan;
        }

        public TimeSpan TimeSpan { get; private set; }

        public static KeyTime FromTimeSpan(TimeSpan timeSpan)
        {
            return new KeyTime(timeSpan);
        }

        public static implicit operator KeyTime(TimeSpan timeSpan)
        {
            return new KeyTime(timeSpan);
        }
    }

    public abstract class Timeline : DependencyObject
    {
        protected Timeline()
        {
            Duration = Duration.Automatic;
            SpeedRatio = 1;
            BeginTime = TimeSpan.Zero;
            RepeatBehavior = new RepeatBehavior(1);
        }

        public event EventHandler Completed;

        /// <summary>
        /// Begin never reads this, so the property is still left at the To value, unlike
        /// Silverlight, where an auto-reversing animation ends back at its starting value.
        /// </summary>
        public bool AutoReverse { get; set; }
        public TimeSpan? BeginTime { get; set; }
        public Duration Duration { get; set; }
        public FillBehavior FillBehavior { get; set; }
        public RepeatBehavior RepeatBehavior { get; set; }
        public double SpeedRatio { get; set; }

        /// <summary>
        /// The value the animation leaves its property at; false when it sets none.
        /// </summary>
        internal virtual bool TryGetFinalValue(object current, out object value)
        {
            value = null;
            return false;
        }

        internal void RaiseCompleted()
        {
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }

    public sealed class TimelineCollection : Collection<Timeline>
    {
    }

    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetNameProperty = DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), null);
        public static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);
        private static readonly DependencyProperty TargetProperty = DependencyProperty.RegisterAttached("Target", typeof(DependencyObject), typeof(Storyboard), null);

        private readonly List<Tuple<object, XamlMember, object>> _changed = new List<Tuple<object, XamlMember, object>>();
        private ClockState _state = ClockState.Stopped;
        private int _run;

        public Storyboard()
        {
            Children = new TimelineCollection();
        }

        public TimelineCollection Children { get; private set; }

        /// <summary>
        /// The names of the XAML the storyboard was read from, where TargetName is looked up.
        /// </summary>
        internal Dictionary<string, object> NameScope { get; set; }

        public static void SetTarget(Timeline timeline, DependencyObject target)
        {
            timeline.SetValue(TargetProperty, target);
        }

        public static void SetTargetName(Timeline element, string name)
        {
            element.SetValue(TargetNameProperty, name);
        }

        public static string GetTargetName(Timeline element)
        {
            return (string)element.GetValue(TargetNameProperty);
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
            element.SetValue(TargetPropertyProperty, path);
        }

        public static PropertyPath GetTargetProperty(Timeline element)
        {
            return (PropertyPath)element.GetValue(TargetPropertyProperty);
        }

        /// <summary>
        /// Completes at once: the animated properties take their final values and Completed follows on
        /// the dispatcher. Repeating forever, the storyboard stays active and changes nothing.
        /// </summary>
        public void Begin()
        {
            Restore();
            _state = ClockState.Active;
            if (RepeatBehavior.IsForever)
            {
                return;
            }
            if (FillBehavior == FillBehavior.HoldEnd)
            {
                Apply(this, null, null);
            }
            _state = FillBehavior == FillBehavior.HoldEnd ? ClockState.Filling : ClockState.Stopped;
            int run = ++_run;
            Dispatcher.Current.BeginInvoke(() =>
            {
                if (run == _run && _state != ClockState.Active)
                {
                    foreach (var child in Children)
                    {
                        child.RaiseCompleted();
                    }
                    RaiseCompleted();
                }
            });
        }

        /// <summary>
        /// Puts the animated properties back to the values they had before Begin.
        /// </summary>
        public void Stop()
        {
            _run++;
            Restore();
            _state = ClockState.Stopped;
        }

        /// <summary>
        /// The body is empty in this stub and the state stays where Begin left it, unlike
        /// Silverlight, which pauses the clock so that GetCurrentState and the animated values stop
        /// where they are.
        /// </summary>
        public void Pause()
        {
        }

        /// <summary>
        /// The body is empty in this stub, so Resume has nothing to restart, unlike Silverlight,
        /// which restarts a paused clock.
        /// </summary>
        public void Resume()
        {
        }

        /// <summary>
        /// The offset is ignored in this stub and no values move, unlike Silverlight, which moves
        /// the clock to that time.
        /// </summary>
        public void Seek(TimeSpan offset)
        {
        }

        public void SeekAlignedToLastTick(TimeSpan offset)
        {
        }

        /// <summary>
        /// The body is empty in this stub, unlike Silverlight, which jumps to the end values. Begin
        /// has already applied those values, so only the state is unaffected.
        /// </summary>
        public void SkipToFill()
        {
        }

        public ClockState GetCurrentState()
        {
            return _state;
        }

        /// <summary>
        /// This stub always returns zero, unlike Silverlight, which reports how far the clock has
        /// run.
        /// </summary>
        public TimeSpan GetCurrentTime()
        {
            return TimeSpan.Zero;
        }

        private void Apply(Storyboard storyboard, object inheritedTarget, PropertyPath inheritedPath)
        {
            foreach (var child in storyboard.Children)
            {
                var target = ResolveTarget(child) ?? inheritedTarget;
                var path = GetTargetProperty(child) ?? inheritedPath;
                if (child is Storyboard inner)
                {
                    Apply(inner, target, path);
                    continue;
                }
                // A child with no target or path is skipped silently here, unlike Silverlight,
                // where Begin throws an InvalidOperationException when a target cannot be
                // resolved.
                if (target == null || path == null)
                {
                    continue;
                }
                try
                {
                    SetPath(target, path, child);
                }
                catch (Exception ex) when (ex is XamlParseException || ex is ArgumentException || ex is InvalidCastException || ex is Reflection.TargetInvocationException || ex is NullReferenceException)
                {
                    // An animation whose target the stand-in cannot reach changes nothing.
                }
            }
        }

        private object ResolveTarget(Timeline timeline)
        {
            var target = timeline.GetValue(TargetProperty);
            if (target != null)
            {
                return target;
            }
            string name = GetTargetName(timeline);
            if (name == null)
            {
                return null;
            }
            object found = null;
            if (NameScope != null && NameScope.TryGetValue(name, out found))
            {
                return found;
            }
            return (Application.Current?.RootVisual as FrameworkElement)?.FindName(name);
        }

        /// <summary>
        /// Walks "(Owner.Property).(Owner.Property)" from the target and sets the last step.
        /// </summary>
        private void SetPath(object target, PropertyPath path, Timeline animation)
        {
            var steps = Steps(path.Property != null ? path.Property.Name : path.Path).ToList();
            object o = target;
            for (int i = 0; i < steps.Count; i++)
            {
                string step = steps[i];
                int index = -1;
                int bracket = step.IndexOf('[');
                if (bracket >= 0)
                {
                    index = int.Parse(step.Substring(bracket + 1, step.IndexOf(']') - bracket - 1), Globalization.CultureInfo.InvariantCulture);
                    step = step.Substring(0, bracket);
                }
                var member = Member(o, step.Trim('(', ')'));
                bool last = i == steps.Count - 1 && index < 0;
                if (!last)
                {
                    o = member.GetValue(o);
                    if (index >= 0)
                    {
                        o = ((Collections.IList)o)[index];
                    }
                    continue;
                }
                var old = member.GetValue(o);
                if (animation.TryGetFinalValue(old, out var value))
                {
                    _changed.Add(Tuple.Create(o, member, old));
                    member.SetValue(o, value);
                }
            }
        }

        private static XamlMember Member(object o, string name)
        {
            int dot = name.LastIndexOf('.');
            XamlMember member = null;
            if (dot > 0)
            {
                var owner = XamlTypes.ResolveType(XamlTypes.PresentationNamespace, name.Substring(0, dot), null);
                name = name.Substring(dot + 1);
                member = owner.IsInstanceOfType(o) ? XamlTypes.FindMember(o.GetType(), name) : XamlTypes.FindAttached(owner, name);
            }
            else
            {
                member = XamlTypes.FindMember(o.GetType(), name);
            }
            if (member == null)
            {
                throw new ArgumentException("No property '" + name + "' on " + o.GetType().Name + ".");
            }
            return member;
        }

        private static IEnumerable<string> Steps(string path)
        {
            int depth = 0;
            int start = 0;
            for (int i = 0; i < path.Length; i++)
            {
                if (path[i] == '(')
                {
                    depth++;
                }
                else if (path[i] == ')')
                {
                    depth--;
                }
                else if (path[i] == '.' && depth == 0)
                {
                    yield return path.Substring(start, i - start);
                    start = i + 1;
                }
            }
            yield return path.Substring(start);
        }

        private void Restore()
        {
            for (int i = _changed.Count - 1; i >= 0; i--)
            {
                try
                {
                    _changed[i].Item2.SetValue(_changed[i].Item1, _changed[i].Item3);
                }
                catch (Exception ex) when (ex is XamlParseException || ex is ArgumentException || ex is Reflection.TargetInvocationException)
                {
                }
            }
            _changed.Clear();
        }
    }
}
