/*
 * Draws a speech-bubble shape around arbitrary content: a rounded rectangle with an optional
 * triangular leader on the left, right, top or bottom. OnApplyTemplate looks up the named template
 * parts and hooks the content presenter's SizeChanged event, so each content resize, and each
 * LeaderPosition change, calls Render. Render derives the bubble size from the presenter's actual
 * size and asks RenderPath to rebuild the geometry for the outer path and, when present, an inset
 * inner path. It then sets the presenter's margin so the content clears the leader. The three
 * template-part fields are the state shared between these steps.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    public class Bubble : ContentControl
    {
        #region Constructor

        public Bubble()
        {
            // Makes the control resolve its default style, and so its template with the named
            // parts read in OnApplyTemplate, by its own type.
            this.DefaultStyleKey = typeof(Bubble);
        }
        #endregion

        #region Fields

        /// <summary>
        /// Space reserved on every side of the body for the shadow. The inner path is inset by this
        /// amount, and on the outer path the leader base is widened by twice it.
        /// </summary>
        private const int SHADOW_SIZE = 3;

        #endregion

        #region Dependency properties

        /// <summary>
        /// CornerRadius, LeaderSize and LeaderTop have no change callback, so setting them alone
        /// does not redraw. Their new values take effect at the next content resize or
        /// LeaderPosition change.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register( "CornerRadius", typeof(int), typeof(Bubble), new PropertyMetadata(null));
        public static readonly DependencyProperty LeaderSizeProperty = DependencyProperty.Register("LeaderSize", typeof(int), typeof(Bubble), new PropertyMetadata(null));
        public static readonly DependencyProperty LeaderTopProperty = DependencyProperty.Register("LeaderTop", typeof(int), typeof(Bubble), new PropertyMetadata(null));
        /// <summary>
        /// Only this property redraws on change, through OnPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty LeaderPositionProperty = DependencyProperty.Register("LeaderPosition", typeof(BubbleLeaderPosition), typeof(Bubble), new PropertyMetadata(OnPropertyChanged));

        #endregion

        #region Properties

        public int CornerRadius
        {
            get { return (int)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// Depth of the leader triangle. Its base spans 2 * (LeaderSize + shadow size) along the
        /// edge it sits on.
        /// </summary>
        public int LeaderSize
        {
            get { return (int)GetValue(LeaderSizeProperty); }
            set { SetValue(LeaderSizeProperty, value); }
        }

        /// <summary>
        /// Offset of the leader's base along its edge: measured down from the top for Left and
        /// Right, rightward from the left for Top, and leftward from the right edge for Bottom.
        /// </summary>
        public int LeaderTop
        {
            get { return (int)GetValue(LeaderTopProperty); }
            set { SetValue(LeaderTopProperty, value); }
        }

        public BubbleLeaderPosition LeaderPosition
        {
            get { return (BubbleLeaderPosition)GetValue(LeaderPositionProperty); }
            set { SetValue(LeaderPositionProperty, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Template parts found by name in OnApplyTemplate. They are null until then, and InnerPath
        /// may stay null because drawing it is optional.
        /// </summary>
        private Path _OuterPath;
        private Path _InnerPath;
        private ContentPresenter _ContentContainer;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The casts throw if a part with this name exists but has another type; a missing part
            // yields null.
            _OuterPath = (Path)GetTemplateChild("OuterPath");
            _InnerPath = (Path)GetTemplateChild("InnerPath");
            _ContentContainer = (ContentPresenter)GetTemplateChild("ContentContainer");

            // Only the outer path and the content presenter are required. Without them no handler
            // is attached, and resizing never redraws the shape.
            if (_OuterPath != null && _ContentContainer != null)
                _ContentContainer.SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Render();
        }

        /// <summary>
        /// Static callback required by the dependency property system. It forwards to the instance
        /// whose LeaderPosition changed.
        /// </summary>
        private static void OnPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as Bubble).Render();
        }

        protected void Render()
        {
            // Guards calls that arrive before OnApplyTemplate has found the parts, such as an
            // early LeaderPosition change.
            if (_ContentContainer == null || _OuterPath == null)
                return;

            // The width adds 2, the shadow on both sides and the leader depth, for every leader
            // position. For content 100 wide and LeaderSize 10 this gives 100 + 2 + 6 + 10 = 118.
            // The height gets the same 2 + 6 but no leader depth, so content 40 high gives 48.
            double width = _ContentContainer.ActualWidth + 2.0 + 2.0 * SHADOW_SIZE + LeaderSize;
            double height = _ContentContainer.ActualHeight + 2.0 + 2.0 * SHADOW_SIZE;

            // The outer path fills the computed size; e.g. width 118 gives right = 118.
            RenderPath(_OuterPath, 0.0, 0.0, width, height, SHADOW_SIZE);
            // The inner path is inset by the shadow on all four sides and drawn with zero shadow
            // size. For the 118 by 48 example it spans x 3 to 115 and y 3 to 45.
            if (_InnerPath != null)
                RenderPath(_InnerPath, SHADOW_SIZE, SHADOW_SIZE, width - SHADOW_SIZE, height - SHADOW_SIZE, 0.0);

            // Moves the content away from the leader side. Left gives a left margin of LeaderSize
            // + 4, Right gives a right margin of LeaderSize + 4, and None gives 4 all round. Top
            // and Bottom match no case, so the presenter keeps whatever margin it already had.
            switch (LeaderPosition)
            {
                case BubbleLeaderPosition.Left:
                    _ContentContainer.Margin = new Thickness(LeaderSize + SHADOW_SIZE + 1, 4.0, 4.0, 4.0);
                    break;
                case BubbleLeaderPosition.Right:
                    _ContentContainer.Margin = new Thickness(4.0, 4.0, 4+LeaderSize, 4.0);
                    break;
                case BubbleLeaderPosition.None:
                    _ContentContainer.Margin = new Thickness(4.0);
                    break;
            }
        }

        /// <summary>
        /// Builds a new geometry on each call as one closed figure traced clockwise, with
        /// quarter-circle corner arcs of radius CornerRadius. The shadowSize argument only widens
        /// the leader base, which lets the outer and inner leaders share one tip position.
        /// </summary>
        private void RenderPath(Path path, double left, double top, double right, double bottom, double shadowSize)
        {
            PathGeometry pathGeometry = new PathGeometry();
            PathFigure pathFigure = new PathFigure { IsClosed = true };
            pathGeometry.Figures.Add(pathFigure);

            switch (LeaderPosition)
            {
                case BubbleLeaderPosition.None:
                    {
                        // Plain rounded rectangle. It starts just below the top-left corner, and
                        // IsClosed draws the last edge back up the left side.
                        pathFigure.StartPoint = new Point() { X = left, Y = top + CornerRadius };

                        pathFigure.Segments.Add(new ArcSegment() { Point = new Point() { X = left + CornerRadius, Y = top }, SweepDirection = SweepDirection.Clockwise, Size = new Size() { Width = CornerRadius, Height = CornerRadius } });
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = right - CornerRadius, Y = top } });
                        pathFigure.Segments.Add(new ArcSegment() { Point = new Point() { X = right, Y = top + CornerRadius }, SweepDirection = SweepDirection.Clockwise, Size = new Size() { Width = CornerRadius, Height = CornerRadius } });
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = right, Y = bottom - CornerRadius } });
                        pathFigure.Segments.Add(new ArcSegment() { Point = new Point() { X = right - CornerRadius, Y = bottom }, SweepDirection = SweepDirection.Clockwise, Size = new Size() { Width = CornerRadius, Height = CornerRadius } });
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = left + CornerRadius, Y = bottom } });
                        pathFigure.Segments.Add(new ArcSegment() { Point = new Point() { X = left, Y = bottom - CornerRadius }, SweepDirection = SweepDirection.Clockwise, Size = new Size() { Width = CornerRadius, Height = CornerRadius } });
                        break;
                    }

                case BubbleLeaderPosition.Left:
                    {
                        // The body's left edge moves in by LeaderSize, leaving room for the
                        // triangle between left and left + LeaderSize.
                        pathFigure.StartPoint = new Point() { X = left + LeaderSize, Y = top + CornerRadius };

                        pathFigure.Segments.Add(new ArcSegment() { Point = new Point() { X = left + LeaderSize + CornerRadius, Y = top }, SweepDirection = SweepDirection.Clockwise, Size = new Size() { Width = CornerRadius, Height = CornerRadius } });
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = right - CornerRadius, Y = top } });
                        pathFigure.Segments.Add(new ArcSegment() { Point = new Point() { X = right, Y = top + CornerRadius }, SweepDirection = SweepDirection.Clockwise, Size = new Size() { Width = CornerRadius, Height = CornerRadius } });
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = right, Y = bottom - CornerRadius } });
                        pathFigure.Segments.Add(new ArcSegment() { Point = new Point() { X = right - CornerRadius, Y = bottom }, SweepDirection = SweepDirection.Clockwise, Size = new Size() { Width = CornerRadius, Height = CornerRadius } });
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = left + LeaderSize + CornerRadius, Y = bottom } });
                        pathFigure.Segments.Add(new ArcSegment() { Point = new Point() { X = left + LeaderSize, Y = bottom - CornerRadius }, SweepDirection = SweepDirection.Clockwise, Size = new Size() { Width = CornerRadius, Height = CornerRadius } });
                        // Coming up the left edge, the outline goes out to the tip at x = left and
                        // back in. With LeaderTop 10, LeaderSize 10, shadow 3 and top 0, the outer
                        // base runs from y 36 up to 10 with the tip at 23. The inner path (top 3,
                        // shadow 0) runs from 33 to 13 with its tip also at 23.
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = left + LeaderSize, Y = top + LeaderTop + 2 * LeaderSize + 2 * shadowSize } });
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = left, Y = top + LeaderTop + LeaderSize + shadowSize } });
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = left + LeaderSize, Y = top + LeaderTop } });
                        break;
                    }

                case BubbleLeaderPosition.Right:
                    {
                        pathFigure.StartPoint = new Point() { X = left, Y = top + CornerRadius };

                        pathFigure.Segments.Add(new ArcSegment() { Point = new Point() { X = left + CornerRadius, Y = top }, SweepDirection = SweepDirection.Clockwise, Size = new Size() { Width = CornerRadius, Height = CornerRadius } });
                        // The body's right edge is right - LeaderSize. The leader is inserted on
                        // the way down that edge and points out to x = right at the middle of its
                        // base.
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = right - LeaderSize - CornerRadius, Y = top } });
                        pathFigure.Segments.Add(new ArcSegment() { Point = new Point() { X = right - LeaderSize, Y = top + CornerRadius }, SweepDirection = SweepDirection.Clockwise, Size = new Size() { Width = CornerRadius, Height = CornerRadius } });
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = right - LeaderSize, Y = top + LeaderTop } });
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = right, Y = top + LeaderTop + LeaderSize + shadowSize } });
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = right - LeaderSize, Y = top + LeaderTop + 2 * LeaderSize + 2 * shadowSize } });
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = right - LeaderSize, Y = bottom - CornerRadius } });
                        pathFigure.Segments.Add(new ArcSegment() { Point = new Point() { X = right - LeaderSize - CornerRadius, Y = bottom }, SweepDirection = SweepDirection.Clockwise, Size = new Size() { Width = CornerRadius, Height = CornerRadius } });
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = left + CornerRadius, Y = bottom } });
                        pathFigure.Segments.Add(new ArcSegment() { Point = new Point() { X = left, Y = bottom - CornerRadius }, SweepDirection = SweepDirection.Clockwise, Size = new Size() { Width = CornerRadius, Height = CornerRadius } });
                        break;
                    }

                case BubbleLeaderPosition.Top:
                    {
                        pathFigure.StartPoint = new Point() { X = left, Y = top + CornerRadius };

                        pathFigure.Segments.Add(new ArcSegment() { Point = new Point() { X = left + CornerRadius, Y = top }, SweepDirection = SweepDirection.Clockwise, Size = new Size() { Width = CornerRadius, Height = CornerRadius } });
                        // Top uses the same narrowed right edge as Right and cuts the leader into
                        // the top edge. With LeaderTop 20, LeaderSize 10 and shadow 3, the outer
                        // base runs from x 20 to 46 with the tip at (33, top - 10). That tip lies
                        // above the area Render sized.
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = left + LeaderTop, Y = top } });
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = left + LeaderTop + LeaderSize + shadowSize, Y = top - LeaderSize } });
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = left + LeaderTop + 2 * LeaderSize + 2 * shadowSize, Y = top } });
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = right - LeaderSize - CornerRadius, Y = top } });
                        pathFigure.Segments.Add(new ArcSegment() { Point = new Point() { X = right - LeaderSize, Y = top + CornerRadius }, SweepDirection = SweepDirection.Clockwise, Size = new Size() { Width = CornerRadius, Height = CornerRadius } });
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = right - LeaderSize, Y = bottom - CornerRadius } });
                        pathFigure.Segments.Add(new ArcSegment() { Point = new Point() { X = right - LeaderSize - CornerRadius, Y = bottom }, SweepDirection = SweepDirection.Clockwise, Size = new Size() { Width = CornerRadius, Height = CornerRadius } });
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = left + CornerRadius, Y = bottom } });
                        pathFigure.Segments.Add(new ArcSegment() { Point = new Point() { X = left, Y = bottom - CornerRadius }, SweepDirection = SweepDirection.Clockwise, Size = new Size() { Width = CornerRadius, Height = CornerRadius } });
                        break;
                    }

                case BubbleLeaderPosition.Bottom:
                    {
                        pathFigure.StartPoint = new Point() { X = left, Y = top + CornerRadius };

                        pathFigure.Segments.Add(new ArcSegment() { Point = new Point() { X = left + CornerRadius, Y = top }, SweepDirection = SweepDirection.Clockwise, Size = new Size() { Width = CornerRadius, Height = CornerRadius } });
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = right - LeaderSize - CornerRadius, Y = top } });
                        pathFigure.Segments.Add(new ArcSegment() { Point = new Point() { X = right - LeaderSize, Y = top + CornerRadius }, SweepDirection = SweepDirection.Clockwise, Size = new Size() { Width = CornerRadius, Height = CornerRadius } });
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = right - LeaderSize, Y = bottom - CornerRadius } });
                        pathFigure.Segments.Add(new ArcSegment() { Point = new Point() { X = right - LeaderSize - CornerRadius, Y = bottom }, SweepDirection = SweepDirection.Clockwise, Size = new Size() { Width = CornerRadius, Height = CornerRadius } });
                        // Going left along the bottom edge, the leader is measured from the right
                        // edge and uses the constant SHADOW_SIZE as well as shadowSize. With right
                        // 118, LeaderTop 20 and LeaderSize 10, the outer path gives x 95, tip 85,
                        // then 75. The inner path (right 115, shadow 0) gives 92, tip 85, then 78,
                        // so both tips meet at x 85, LeaderSize below bottom.
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = right - LeaderTop - SHADOW_SIZE, Y = bottom } });
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = right - LeaderTop - LeaderSize - shadowSize, Y = bottom + LeaderSize } });
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = right - LeaderTop - 2 * LeaderSize - 2 * shadowSize + SHADOW_SIZE, Y = bottom } });
                        pathFigure.Segments.Add(new LineSegment() { Point = new Point() { X = left + CornerRadius, Y = bottom } });
                        pathFigure.Segments.Add(new ArcSegment() { Point = new Point() { X = left, Y = bottom - CornerRadius }, SweepDirection = SweepDirection.Clockwise, Size = new Size() { Width = CornerRadius, Height = CornerRadius } });
                        break;
                    }
            }

            // Replaces the whole geometry, so no segments from an earlier LeaderPosition remain.
            path.Data = pathGeometry;
        }

        #endregion
    }
}
