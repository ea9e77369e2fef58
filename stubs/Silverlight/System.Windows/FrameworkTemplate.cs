// Stand-in for the Silverlight runtime (System.Windows): templates keep their XAML and make a fresh tree
// of stand-in objects from it each time they are used.
using System.Collections.Generic;
using System.Windows.Markup;
using System.Xml.Linq;

namespace System.Windows
{
    public abstract class FrameworkTemplate : DependencyObject
    {
        /// <summary>
        /// The template's content element, as the XAML reader found it.
        /// </summary>
        internal XElement Xaml { get; set; }

        /// <summary>
        /// What the reader knew where the template was written (component, resources around it).
        /// </summary>
        internal XamlTemplateContext Context { get; set; }

        /// <summary>
        /// A new tree from the template, its names in a scope of its own; templatedParent gives
        /// TemplateBinding its values.
        /// </summary>
        internal DependencyObject Instantiate(DependencyObject templatedParent, out Dictionary<string, object> names, out List<TemplateBindingLink> templateBindings)
        {
            if (Xaml == null)
            {
                names = new Dictionary<string, object>();
                templateBindings = new List<TemplateBindingLink>();
                return null;
            }
            return XamlLoader.Instantiate(this, templatedParent, out names, out templateBindings);
        }
    }

    public class DataTemplate : FrameworkTemplate
    {
        /// <summary>
        /// Not used by the stand-in beyond being kept (implicit data templates are not looked up).
        /// </summary>
        public Type DataType { get; set; }

        /// <summary>
        /// A new tree of the template's content.
        /// </summary>
        public DependencyObject LoadContent()
        {
            return Instantiate(null, out _, out _);
        }
    }
}
