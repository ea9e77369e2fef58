// Stand-in for the Silverlight runtime (System.Windows.Controls): the out-of-browser web browser
// control. Navigate fetches the page for real through .NET's networking (which honours HTTP_PROXY);
// nothing is rendered. Scripts the code invokes are recorded and printed; a page's
// window.external.notify reaches ScriptNotify when the launcher delivers it.
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace System.Windows.Controls
{
    public class NotifyEventArgs : EventArgs
    {
        internal NotifyEventArgs(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }

    public sealed class WebBrowser : FrameworkElement
    {
        private static readonly HttpClient _client = new HttpClient();
        private int _navigation;

        public WebBrowser()
        {
            InvokedScripts = new List<string>();
            ScriptAnswers = new Dictionary<string, string>();
        }

        /// <summary>
        /// What the page's script functions answer, by name, each answer given once (the launcher's
        /// "script"); a function with no answer set answers null.
        /// </summary>
        public Dictionary<string, string> ScriptAnswers { get; private set; }

        public event LoadCompletedEventHandler LoadCompleted;
        public event EventHandler<NotifyEventArgs> ScriptNotify;

        /// <summary>
        /// The address shown; setting it navigates there.
        /// </summary>
        public Uri Source
        {
            get { return _source; }
            set { Navigate(value); }
        }

        private Uri _source;

        /// <summary>
        /// The text of the page shown (fetched, or given to NavigateToString).
        /// </summary>
        internal string Document { get; private set; }

        /// <summary>
        /// The scripts invoked on the page, as "name(arg, ...)", the latest last.
        /// </summary>
        public IList<string> InvokedScripts { get; private set; }

        /// <summary>
        /// Fetches the page; LoadCompleted follows on the dispatcher (also when the fetch fails, with
        /// the error as the page's text). A later navigation supersedes one still loading.
        /// </summary>
        public void Navigate(Uri source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            int navigation = ++_navigation;
            _source = source;
            var dispatcher = Dispatcher.Current;
            Task.Run(async () =>
            {
                string page;
                try
                {
                    page = await _client.GetStringAsync(source);
                }
                catch (Exception ex)
                {
                    page = "Navigation to " + source + " failed: " + ex.Message;
                }
                dispatcher.BeginInvoke(() => Complete(navigation, page, source));
            });
        }

        public void NavigateToString(string text)
        {
            int navigation = ++_navigation;
            _source = null;
            Dispatcher.Current.BeginInvoke(() => Complete(navigation, text, null));
        }

        /// <summary>
        /// Runs a script function of the page: recorded and printed; it answers what ScriptAnswers holds for it, else null.
        /// </summary>
        public object InvokeScript(string scriptName, params string[] args)
        {
            var call = scriptName + "(" + string.Join(", ", args ?? new string[0]) + ")";
            InvokedScripts.Add(call);
            Console.WriteLine("[WebBrowser] InvokeScript " + call);
            string answer;
            return ScriptAnswers.Remove(scriptName, out answer) ? answer : null;
        }

        /// <summary>
        /// The page called window.external.notify(value) (the launcher's "notify").
        /// </summary>
        public void RaiseScriptNotify(string value)
        {
            ScriptNotify?.Invoke(this, new NotifyEventArgs(value));
        }

        private void Complete(int navigation, string page, Uri source)
        {
            if (navigation != _navigation)
            {
                return;
            }
            Document = page;
            LoadCompleted?.Invoke(this, new NavigationEventArgs(null, source));
        }
    }
}
