// Stand-in for the Silverlight runtime (System.Windows.Media): geometry as plain values, figures and
// segments kept as given, path markup ("M 0,0 L 10,10 Z") kept as text; nothing is drawn.
using System.Collections.ObjectModel;
using System.Windows.Markup;

namespace System.Windows.Media
{
    public enum SweepDirection
    {
        Counterclockwise,
        Clockwise
    }

    /// <summary>
    /// Geometry keeps only Transform here, as a plain property; Silverlight's Geometry also reports
    /// Bounds, which this stub does not compute.
    /// </summary>
    public abstract class Geometry : DependencyObject
    {
        public Transform Transform { get; set; }
    }

    public abstract class PathSegment : DependencyObject
    {
    }

    public sealed class LineSegment : PathSegment
    {
        public Point Point { get; set; }
    }

    public sealed class ArcSegment : PathSegment
    {
        public Point Point { get; set; }
        public Size Size { get; set; }
        public double RotationAngle { get; set; }
        public bool IsLargeArc { get; set; }
        public SweepDirection SweepDirection { get; set; }
    }

    public sealed class BezierSegment : PathSegment
    {
        public Point Point1 { get; set; }
        public Point Point2 { get; set; }
        public Point Point3 { get; set; }
    }

    public sealed class PathSegmentCollection : Collection<PathSegment>
    {
    }

    [ContentProperty("Segments")]
    public sealed class PathFigure : DependencyObject
    {
        public PathFigure()
        {
            Segments = new PathSegmentCollection();
            IsFilled = true;
        }

        public PathSegmentCollection Segments { get; set; }
        public Point StartPoint { get; set; }
        public bool IsClosed { get; set; }
        public bool IsFilled { get; set; }
    }

    public sealed class PathFigureCollection : Collection<PathFigure>
    {
    }

    [ContentProperty("Figures")]
    public sealed class PathGeometry : Geometry
    {
        public PathGeometry()
        {
            Figures = new PathFigureCollection();
        }

        public PathFigureCollection Figures { get; set; }

        /// <summary>
        /// The path markup the geometry was read from, if any (not parsed into figures).
        /// </summary>
        internal string Text { get; set; }

        public override string ToString()
        {
            return Text ?? base.ToString();
        }
    }

    public sealed class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
        public double RadiusX { get; set; }
        public double RadiusY { get; set; }
    }

    public sealed class EllipseGeometry : Geometry
    {
        public Point Center { get; set; }
        public double RadiusX { get; set; }
        public double RadiusY { get; set; }
    }
}
