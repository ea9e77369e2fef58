/*
 * Shows a floating marker made of a plus-sign image and a text label, which the caller positions
 * on a Canvas and shows or hides on demand.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
namespace Zaldalin.Lanbevik.Playerapp.Host
{
    public partial class CustomCursor : UserControl
    {
        public CustomCursor()
        {
            InitializeComponent();
            // The image is set after InitializeComponent because CursorImage exists only once the
            // XAML has loaded.
            SetCursor();
        }

        public void SetCursor()
        {
            //Get the bitmap
            CursorImage.Source = new BitmapImage(new Uri("Icons/plusSign.png", UriKind.Relative));
            CursorImage.Stretch = Stretch.None;
        }

        public void MoveTo(Point pt, string item)
        {
            splroot.Visibility = Visibility.Visible;
            splroot.SetValue(Canvas.LeftProperty, pt.X + 0);
            // The label sits level with the point and 10 units below it, e.g. point (50, 20) gives
            // left 50, top 30.
            splroot.SetValue(Canvas.TopProperty, pt.Y + 10);
            txtitem.Text = item;
        }
        public void HideCursor()
        {
            splroot.Visibility = Visibility.Collapsed;
        }

        public void ShowCursorImage()
        {
            CursorImage.Visibility = Visibility.Visible;
        }
        public void HideCursorImage()
        {
            CursorImage.Visibility = Visibility.Collapsed;
        }
    }
}
