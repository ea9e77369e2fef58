// Stand-in for the Silverlight runtime (System.Windows): the application's part of the XAML build, which
// reads a page embedded in its assembly into the object its InitializeComponent belongs to.
using System.Windows.Markup;

namespace System.Windows
{
    public partial class Application
    {
        /// <summary>
        /// Reads the embedded XAML at "/Assembly;component/path" into the component: the root element's
        /// attributes and children are applied to the component itself, its names go to its name scope.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }
            if (resourceLocator == null)
            {
                throw new ArgumentNullException(nameof(resourceLocator));
            }
            XamlLoader.LoadComponent(component, resourceLocator);
        }
    }
}
