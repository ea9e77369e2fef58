/*
 * Small helpers used across the player: a null-guarded call used for raising events, a
 * visual-state switch posted to a control's dispatcher, and XML lookups that turn a missing or
 * unreadable element into null instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Text.RegularExpressions;
using System.Linq;
using System.Xml.Linq;

namespace Zaldalin.Solsavan.baseplayer.infrastructure.extensions
{
    public static class Extensions
    {
        private delegate void gtvsDelegate(Control control, string state);
        private static void _GoToVisualState(Control control, string state) => VisualStateManager.GoToState(control, state, true);

        /// <summary>
        /// When raising events, the delegate is read once into item, so a handler removed after the
        /// null check does not lead to a call on null.
        /// </summary>
        public static void IfNotNull<T>(this T item, Action<T> action) where T : class { if (item != null) action(item); }
        public static void GoToVisualState(this Control control, string state)
        {
            // BeginInvoke queues the change on the control's dispatcher and returns at once, so
            // callers on any thread may use it; the state is entered with transitions.
            control.Dispatcher.BeginInvoke(new gtvsDelegate(_GoToVisualState), new object[] { control, state });
        }


        /// <summary>
        /// Get the XML element
        /// </summary>
        /// <param name="xml">XML document</param>
        /// <param name="node">Node name</param>
        public static XElement TryGetElement(this XDocument xml, string node)
        {
            try
            {   
                // No match gives null. Two or more matches make Single throw, which the catch also
                // turns into null, as it does a document without a root.
                return (xml.Root.Descendants(node).Any() == true) ? xml.Root.Descendants(node).Select(q => q).Single() : null;
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Get the multiple XML element
        /// </summary>
        /// <param name="xml">XML document</param>
        /// <param name="node">Node name</param>
        public static IEnumerable<XElement> TryGetElements(this XDocument xml, string node)
        {
            try
            {
                return (xml.Root.Descendants(node).Any() == true) ? xml.Root.Descendants(node).Select(q => q) : null;
            }
            catch
            {
                return null;
            }
        }

        private static Regex _xml = new Regex(@"(<\?xml[^>]*\?>.*)", RegexOptions.Singleline);
        public static XDocument TryGetXml(this string response)
        {
            // Singleline lets the match run across line breaks, so everything from the first XML
            // declaration to the end of the string is parsed and any text before it is skipped. No
            // declaration gives null; a parse error is not caught here.
            Match m = _xml.Match(response);
            return (m.Success) ? XDocument.Parse(m.Value) : null;
        }
    }
}
