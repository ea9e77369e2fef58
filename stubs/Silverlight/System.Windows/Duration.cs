// Stand-in for the Silverlight runtime (System.Windows): a timeline's duration, a time span or
// Automatic or Forever. Nothing is timed.
namespace System.Windows
{
    /// <summary>
    /// Unlike the Silverlight Duration, this stub has no Add, Subtract or Compare, and no equality
    /// or comparison operators.
    /// </summary>
    public struct Duration
    {
        private enum Kind
        {
            Automatic,
            TimeSpan,
            Forever
        }

        private readonly Kind _kind;
        private readonly TimeSpan _timeSpan;

        public Duration(TimeSpan timeSpan)
        {
            _kind = Kind.TimeSpan;
            _timeSpan = timeSpan;
        }

        private Duration(Kind kind)
        {
            _kind = kind;
            _timeSpan = TimeSpan.Zero;
        }

        public static Duration Automatic
        {
            get { return new Duration(Kind.Automatic); }
        }

        public static Duration Forever
        {
            get { return new Duration(Kind.Forever); }
        }

        public bool HasTimeSpan
        {
            get { return _kind == Kind.TimeSpan; }
        }

        public TimeSpan TimeSpan
        {
            get
            {
                if (!HasTimeSpan)
                {
                    throw new InvalidOperationException("The duration has no time span.");
                }
                return _timeSpan;
            }
        }

        public static implicit operator Duration(TimeSpan timeSpan)
        {
            return new Duration(timeSpan);
        }

        public override string ToString()
        {
            return HasTimeSpan ? _timeSpan.ToString() : _kind.ToString();
        }
    }
}
