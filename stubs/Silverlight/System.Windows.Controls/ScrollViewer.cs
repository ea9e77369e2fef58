// Stand-in for the Silverlight runtime (System.Windows.Controls): a scrolling area. No layout measures
// the content, so the offsets are the ones last scrolled to (never below 0).
namespace System.Windows.Controls
{
    public enum ScrollBarVisibility
    {
        Disabled,
        Auto,
        Hidden,
        Visible
    }

    public sealed class ScrollViewer : ContentControl
    {
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Disabled));
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Visible));

        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); }
            set { SetValue(HorizontalScrollBarVisibilityProperty, value); }
        }

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); }
            set { SetValue(VerticalScrollBarVisibilityProperty, value); }
        }

        public double HorizontalOffset { get; private set; }
        public double VerticalOffset { get; private set; }

        public double ViewportWidth
        {
            get { return ActualWidth; }
        }

        public double ViewportHeight
        {
            get { return ActualHeight; }
        }

        public double ExtentWidth
        {
            get { return (Content as FrameworkElement)?.ActualWidth ?? 0; }
        }

        public double ExtentHeight
        {
            get { return (Content as FrameworkElement)?.ActualHeight ?? 0; }
        }

        public double ScrollableWidth
        {
            get { return Math.Max(0, ExtentWidth - ViewportWidth); }
        }

        public double ScrollableHeight
        {
            get { return Math.Max(0, ExtentHeight - ViewportHeight); }
        }

        public static ScrollBarVisibility GetHorizontalScrollBarVisibility(DependencyObject element)
        {
            return (ScrollBarVisibility)element.GetValue(HorizontalScrollBarVisibilityProperty);
        }

        public static void SetHorizontalScrollBarVisibility(DependencyObject element, ScrollBarVisibility value)
        {
            element.SetValue(HorizontalScrollBarVisibilityProperty, value);
        }

        public static ScrollBarVisibility GetVerticalScrollBarVisibility(DependencyObject element)
        {
            return (ScrollBarVisibility)element.GetValue(VerticalScrollBarVisibilityProperty);
        }

        public static void SetVerticalScrollBarVisibility(DependencyObject element, ScrollBarVisibility value)
        {
            element.SetValue(VerticalScrollBarVisibilityProperty, value);
        }

        public void ScrollToHorizontalOffset(double offset)
        {
            // The offset is only kept from going below 0 here; Silverlight also keeps it at or
            // below ScrollableWidth.
            HorizontalOffset = Math.Max(0, offset);
        }

        public void ScrollToVerticalOffset(double offset)
        {
            VerticalOffset = Math.Max(0, offset);
        }

        /// <summary>
        /// Does nothing in this stub; in Silverlight it makes the viewer take in the scrolling
        /// information again.
        /// </summary>
        public void InvalidateScrollInfo()
        {
        }
    }
}
