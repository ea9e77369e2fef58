// Stand-in for the Silverlight runtime (System.Windows.Markup): XamlReader.Load makes a new tree of
// stand-in objects from XAML text.
namespace System.Windows.Markup
{
    public static partial class XamlReader
    {
        /// <summary>
        /// The object tree the XAML describes (its root element must declare the xmlns it uses).
        /// </summary>
        public static object Load(string xaml)
        {
            if (xaml == null)
            {
                throw new ArgumentNullException(nameof(xaml));
            }
            return XamlLoader.Load(xaml);
        }
    }
}
