// Stand-in for the Silverlight runtime (System.Windows.Browser): the hosting web page. No page is here:
// what the code asks of the page is printed.
namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        private static readonly HtmlWindow _window = new HtmlWindow();

        public static HtmlWindow Window
        {
            get { return _window; }
        }
    }

    public sealed class HtmlWindow
    {
        internal HtmlWindow()
        {
        }

        /// <summary>
        /// The page's alert box: printed.
        /// </summary>
        public void Alert(string alertText)
        {
            Console.WriteLine("[Alert] " + alertText);
        }

        /// <summary>
        /// Runs script in the page: printed, as no page is here; nothing comes back.
        /// </summary>
        public object Eval(string code)
        {
            Console.WriteLine("[Eval] " + code);
            return null;
        }
    }
}
