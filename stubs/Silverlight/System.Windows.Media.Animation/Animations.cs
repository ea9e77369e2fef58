// Stand-in for the Silverlight runtime (System.Windows.Media.Animation): animations as plain objects;
// each only tells the value it leaves its property at when its storyboard completes.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Markup;

namespace System.Windows.Media.Animation
{
    public sealed class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        public double? By { get; set; }

        internal override bool TryGetFinalValue(object current, out object value)
        {
            double start = From ?? (current is double d ? d : 0);
            value = To ?? (By.HasValue ? start + By.Value : (double?)null);
            return value != null;
        }
    }

    public sealed class ColorAnimation : Timeline
    {
        public Color? From { get; set; }
        public Color? To { get; set; }
        public Color? By { get; set; }

        internal override bool TryGetFinalValue(object current, out object value)
        {
            // From and By are not read here, so an animation with only By sets nothing, unlike
            // Silverlight, which ends at the start colour plus By.
            value = To;
            return value != null;
        }
    }

    public sealed class PointAnimation : Timeline
    {
        public Point? From { get; set; }
        public Point? To { get; set; }
        public Point? By { get; set; }

        internal override bool TryGetFinalValue(object current, out object value)
        {
            // As with ColorAnimation, only To counts here, so an animation with only By leaves the
            // point unchanged, unlike Silverlight, which ends at the start point plus By.
            value = To;
            return value != null;
        }
    }

    #region key frames

    public abstract class ObjectKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }
        public object Value { get; set; }
    }

    public sealed class DiscreteObjectKeyFrame : ObjectKeyFrame
    {
    }

    public sealed class ObjectKeyFrameCollection : Collection<ObjectKeyFrame>
    {
    }

    /// <summary>
    /// Leaves the property at the value of its last key frame (text from XAML is converted when set).
    /// </summary>
    [ContentProperty("KeyFrames")]
    public sealed class ObjectAnimationUsingKeyFrames : Timeline
    {
        public ObjectAnimationUsingKeyFrames()
        {
            KeyFrames = new ObjectKeyFrameCollection();
        }

        public ObjectKeyFrameCollection KeyFrames { get; private set; }

        internal override bool TryGetFinalValue(object current, out object value)
        {
            var last = KeyFrames.OrderBy(k => k.KeyTime.TimeSpan).LastOrDefault();
            value = last?.Value;
            return last != null;
        }
    }

    public abstract class DoubleKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }
        public double Value { get; set; }
    }

    public sealed class DiscreteDoubleKeyFrame : DoubleKeyFrame
    {
    }

    public sealed class LinearDoubleKeyFrame : DoubleKeyFrame
    {
    }

    public sealed class EasingDoubleKeyFrame : DoubleKeyFrame
    {
    }

    public sealed class SplineDoubleKeyFrame : DoubleKeyFrame
    {
    }

    public sealed class DoubleKeyFrameCollection : Collection<DoubleKeyFrame>
    {
    }

    [ContentProperty("KeyFrames")]
    public sealed class DoubleAnimationUsingKeyFrames : Timeline
    {
        public DoubleAnimationUsingKeyFrames()
        {
            KeyFrames = new DoubleKeyFrameCollection();
        }

        public DoubleKeyFrameCollection KeyFrames { get; private set; }

        internal override bool TryGetFinalValue(object current, out object value)
        {
            var last = KeyFrames.OrderBy(k => k.KeyTime.TimeSpan).LastOrDefault();
            value = last?.Value;
            return last != null;
        }
    }

    public abstract class ColorKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }
        public Color Value { get; set; }
    }

    public sealed class DiscreteColorKeyFrame : ColorKeyFrame
    {
    }

    public sealed class LinearColorKeyFrame : ColorKeyFrame
    {
    }

    public sealed class EasingColorKeyFrame : ColorKeyFrame
    {
    }

    public sealed class ColorKeyFrameCollection : Collection<ColorKeyFrame>
    {
    }

    [ContentProperty("KeyFrames")]
    public sealed class ColorAnimationUsingKeyFrames : Timeline
    {
        public ColorAnimationUsingKeyFrames()
        {
            KeyFrames = new ColorKeyFrameCollection();
        }

        public ColorKeyFrameCollection KeyFrames { get; private set; }

        internal override bool TryGetFinalValue(object current, out object value)
        {
            var last = KeyFrames.OrderBy(k => k.KeyTime.TimeSpan).LastOrDefault();
            value = last?.Value;
            return last != null;
        }
    }

    #endregion
}
