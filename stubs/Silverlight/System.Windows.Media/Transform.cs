// Stand-in for the Silverlight runtime (System.Windows.Media): render transforms as plain values;
// nothing is drawn, so they only keep what they are given.
using System.Collections.ObjectModel;
using System.Windows.Markup;

namespace System.Windows.Media
{
    /// <summary>
    /// This stub has no Transform, TryTransform, Inverse or TransformBounds, so no transform here
    /// can map a point. In Silverlight every GeneralTransform can.
    /// </summary>
    public abstract class GeneralTransform : DependencyObject
    {
    }

    public abstract class Transform : GeneralTransform
    {
    }

    public sealed class RotateTransform : Transform
    {
        public double Angle { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    public sealed class ScaleTransform : Transform
    {
        public ScaleTransform()
        {
            ScaleX = 1;
            ScaleY = 1;
        }

        public double ScaleX { get; set; }
        public double ScaleY { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    public sealed class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public sealed class SkewTransform : Transform
    {
        public double AngleX { get; set; }
        public double AngleY { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    public sealed class CompositeTransform : Transform
    {
        public CompositeTransform()
        {
            ScaleX = 1;
            ScaleY = 1;
        }

        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double Rotation { get; set; }
        public double ScaleX { get; set; }
        public double ScaleY { get; set; }
        public double SkewX { get; set; }
        public double SkewY { get; set; }
        public double TranslateX { get; set; }
        public double TranslateY { get; set; }
    }

    public sealed class TransformCollection : Collection<Transform>
    {
    }

    [ContentProperty("Children")]
    public sealed class TransformGroup : Transform
    {
        public TransformGroup()
        {
            Children = new TransformCollection();
        }

        public TransformCollection Children { get; set; }
    }
}
