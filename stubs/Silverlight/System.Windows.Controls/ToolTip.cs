// Stand-in for the Silverlight runtime (System.Windows.Controls): tooltips, kept as the value of the
// element's ToolTipService.ToolTip; nothing pops up.
namespace System.Windows.Controls
{
    public class ToolTip : ContentControl
    {
    }

    public static class ToolTipService
    {
        public static readonly DependencyProperty ToolTipProperty = DependencyProperty.RegisterAttached("ToolTip", typeof(object), typeof(ToolTipService), null);

        public static object GetToolTip(DependencyObject element)
        {
            return element.GetValue(ToolTipProperty);
        }

        public static void SetToolTip(DependencyObject element, object value)
        {
            element.SetValue(ToolTipProperty, value);
        }

        public static readonly DependencyProperty PlacementProperty = DependencyProperty.RegisterAttached("Placement", typeof(System.Windows.Controls.Primitives.PlacementMode), typeof(ToolTipService), null);

        /// <summary>
        /// Where the tooltip would open; kept as the element's value.
        /// </summary>
        public static void SetPlacement(DependencyObject element, System.Windows.Controls.Primitives.PlacementMode value)
        {
            element.SetValue(PlacementProperty, value);
        }
    }
}
