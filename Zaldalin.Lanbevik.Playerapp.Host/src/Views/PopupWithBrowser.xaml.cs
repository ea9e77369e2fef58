using System;
using System.Windows.Controls;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;

namespace Zaldalin.Solsavan.PopupWindow.Views
{
    /// <summary>
    /// A popup showing a portal page; the page's notifications are handed on (OnScriptNotify).
    /// </summary>
    public partial class PopupWithBrowser : UserControl
    {
        public event EventHandler<NotifyEventArgs> OnScriptNotify;

        public PopupWithBrowser(Uri url)
        {
            InitializeComponent();
            ctrlPopupWebBrowser.Navigate(url);
        }

        private void ctrlPopupWebBrowser_ScriptNotify(object sender, NotifyEventArgs e)
        {
            OnScriptNotify.IfNotNull(handler => handler(this, e));
        }
    }
}
