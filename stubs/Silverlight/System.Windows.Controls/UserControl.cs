// Stand-in for the Silverlight runtime (System.Windows.Controls): the base of the XAML pages; its content
// is its one visual child.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(ContentChanged));

        public UIElement Content
        {
            get { return (UIElement)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return Content != null ? base.VisualChildren.Concat(new[] { Content }) : base.VisualChildren; }
        }

        private static void ContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (UserControl)d;
            control.RemoveVisualChild(e.OldValue as UIElement);
            control.AddVisualChild(e.NewValue as UIElement);
        }
    }
}
