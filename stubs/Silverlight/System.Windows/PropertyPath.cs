// Stand-in for the Silverlight runtime (System.Windows): a property path as text ("Opacity",
// "(UIElement.RenderTransform).(RotateTransform.Angle)") or a dependency property.
namespace System.Windows
{
    public sealed class PropertyPath : DependencyObject
    {
        public PropertyPath(string path, params object[] pathParameters)
        {
            Path = path;
        }

        public PropertyPath(object parameter)
        {
            var dp = parameter as DependencyProperty;
            Path = dp != null ? dp.Name : Convert.ToString(parameter, Globalization.CultureInfo.InvariantCulture);
            Property = dp;
        }

        public string Path { get; private set; }

        /// <summary>
        /// The dependency property the path was made from, if any.
        /// </summary>
        internal DependencyProperty Property { get; private set; }

        public override string ToString()
        {
            return Path;
        }
    }
}
