/*
 * Swaps single pages in a shared Grid for the authentication window and records the type of each
 * page left behind, so HistoryBack can build a fresh instance of the previous page. TryRedirect
 * reads a Redirect element from a server XML reply, maps its text to a page type through
 * RedirectTable, and navigates there. Root must be set before either navigation call.
 */
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Zaldalin.Solsavan.baseplayer.infrastructure.authwindow.response;
using System.Xml.Linq;

namespace Zaldalin.Solsavan.baseplayer.infrastructure.authwindow.navigation
{
    /// <summary>
    /// All members are static, so one Root, one RedirectTable and one History are shared by the
    /// whole application.
    /// </summary>
    public class NavigationHelper
    {
        #region Public properties

        /// <summary>
        /// Maps the text of a Redirect element to the page type to build; each type needs a public
        /// parameterless constructor for Activator.CreateInstance.
        /// </summary>
        public static Dictionary<string, Type>
            RedirectTable = new Dictionary<string, Type>();

        /// <summary>
        /// Holds page types rather than instances, so going back builds a new page and any state of
        /// the old one is lost.
        /// </summary>
        public static List<Type>
            History = new List<Type>();

        public static Grid Root { private get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Throws a NullReferenceException if Root has not been set.
        /// </summary>
        public static void Navigate(System.Windows.UIElement page)
        {
            if (Root.Children.Count > 0)
            {
                // Only the first child's type is recorded; Navigate keeps Root to a single child.
                History.Add(Root.Children[0].GetType());
            }

            Root.Children.Clear();
            Root.Children.Add(page);
        }

        /// <summary>
        /// Rebuilds the most recent page type from History and pops it. With an empty History
        /// nothing changes. If creating the page throws, the current page stays and the entry
        /// remains in History.
        /// </summary>
        public static void HistoryBack()
        {
            try
            {
                if (History.Count > 0)
                {
                    System.Windows.UIElement page = (System.Windows.UIElement)Activator.CreateInstance(History[History.Count - 1]);
                    Root.Children.Clear();
                    Root.Children.Add(page);

                    History.RemoveAt(History.Count - 1);
                }
            }
            catch
            {
                // Discard any exception.
            }
        }

        /// <summary>
        /// With no Redirect element nothing happens. A Redirect value missing from RedirectTable
        /// throws, and any exception is thrown again to the caller.
        /// </summary>
        public static void TryRedirect(XDocument xml)
        {
            try
            {
                // The element name is the enum member's name, so the lookup is for an element
                // named Redirect.
                XElement url = xml.TryGetElement((ResponseObject.AuthServerResponseNodes.Redirect).ToString());

                if (url != null)
                {
                    if (RedirectTable.ContainsKey(url.Value))
                    {
                        Navigate((System.Windows.UIElement)Activator.CreateInstance(RedirectTable[url.Value]));
                    }
                    else
                    {
                        throw new Exception("Attempt to redirect user falied.");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
    }
}
