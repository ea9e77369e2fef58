// Stand-in for the Silverlight runtime (System.Windows.Media): gradient brushes as plain values (their
// stops and end points); nothing is painted.
using System.Collections.ObjectModel;
using System.Windows.Markup;

namespace System.Windows.Media
{
    public sealed class GradientStop : DependencyObject
    {
        public Color Color { get; set; }
        public double Offset { get; set; }
    }

    public sealed class GradientStopCollection : Collection<GradientStop>
    {
    }

    [ContentProperty("GradientStops")]
    public abstract class GradientBrush : Brush
    {
        protected GradientBrush()
        {
            GradientStops = new GradientStopCollection();
        }

        public GradientStopCollection GradientStops { get; set; }
    }

    public sealed class LinearGradientBrush : GradientBrush
    {
        public LinearGradientBrush()
        {
            EndPoint = new Point(1, 1);
        }

        /// <summary>
        /// The angle argument is ignored, so StartPoint stays (0,0) and EndPoint stays (1,1). In
        /// Silverlight this constructor sets the gradient's direction from the angle.
        /// </summary>
        public LinearGradientBrush(GradientStopCollection gradientStopCollection, double angle) : this()
        {
            GradientStops = gradientStopCollection;
        }

        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
    }

    public sealed class RadialGradientBrush : GradientBrush
    {
        public RadialGradientBrush()
        {
            Center = new Point(0.5, 0.5);
            GradientOrigin = new Point(0.5, 0.5);
            RadiusX = 0.5;
            RadiusY = 0.5;
        }

        public Point Center { get; set; }
        public Point GradientOrigin { get; set; }
        public double RadiusX { get; set; }
        public double RadiusY { get; set; }
    }
}
