// Stand-in for the Silverlight runtime (System.Windows.Controls.Primitives): content shown above the
// page. While the popup is open its child is one of the open popups' roots beside the root visual (and
// loaded); closing it unloads the child.
using System.Windows.Markup;

namespace System.Windows.Controls.Primitives
{
    [ContentProperty("Child")]
    public sealed class Popup : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Popup), new PropertyMetadata(ChildChanged));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(Popup), new PropertyMetadata(IsOpenChanged));
        /// <summary>
        /// The offsets are only stored in this stub and nothing places the child by them, while in
        /// Silverlight they shift the popup's content from its origin.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(Popup), null);
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(Popup), null);

        public event EventHandler Opened;
        public event EventHandler Closed;

        public UIElement Child
        {
            get { return (UIElement)GetValue(ChildProperty); }
            set { SetValue(ChildProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public double HorizontalOffset
        {
            get { return (double)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        public double VerticalOffset
        {
            get { return (double)GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }

        private void Show(UIElement child)
        {
            if (child == null)
            {
                return;
            }
            lock (OpenPopups)
            {
                OpenPopups.Add(child);
            }
            AddVisualChild(child);
            if (!child.IsLoaded)
            {
                child.Load();
            }
        }

        private void Hide(UIElement child)
        {
            if (child == null)
            {
                return;
            }
            lock (OpenPopups)
            {
                OpenPopups.Remove(child);
            }
            RemoveVisualChild(child);
            child.Unload();
        }

        private static void IsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var popup = (Popup)d;
            if ((bool)e.NewValue)
            {
                popup.Show(popup.Child);
                popup.Opened?.Invoke(popup, EventArgs.Empty);
            }
            else
            {
                popup.Hide(popup.Child);
                popup.Closed?.Invoke(popup, EventArgs.Empty);
            }
        }

        private static void ChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var popup = (Popup)d;
            if (popup.IsOpen)
            {
                popup.Hide(e.OldValue as UIElement);
                popup.Show(e.NewValue as UIElement);
            }
        }
    }
}
