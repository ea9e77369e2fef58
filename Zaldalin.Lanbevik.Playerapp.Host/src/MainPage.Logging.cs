/*
 * Part of the main page that publishes log entries to subscribers of OnLogReady and keeps page
 * state: a static online flag and the playlist tree item currently treated as active.
 */
namespace Zaldalin.Lanbevik.Playerapp.Host
{
    #region Using directives

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using Zaldalin.Lanbevik.Playerapp.Host.Helpers;
    using Zaldalin.Solsavan.Baseplayer.Host.Controls;
    using Zaldalin.Solsavan.Baseplayer.Host.Helpers;
    using Zaldalin.Lanbevik.Playerapp.Infrastructure.Enums;
    using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
    using Zaldalin.Solsavan.CustomTreeView;
    using Zaldalin.Solsavan.CustomTreeView.Controls;
    using Zaldalin.Solsavan.DataGridPlayList.Controls;
    using Zaldalin.Solsavan.Logger;
    using Zaldalin.Solsavan.PopupWindow.Controls;
    using Zaldalin.Solsavan.PopupWindow.Views;
    using Zaldalin.Solsavan.RadioImageListBox.Controls;
    using Zaldalin.Solsavan.RecentVisitedRadio.Controls;
    using Zaldalin.Solsavan.DownloadManager.Controls;
    using Zaldalin.Solsavan.LinksListBoxControl.Controls;
    using Zaldalin.Solsavan.HorizontalListBoxControl;
    using ListBoxControl = Zaldalin.Solsavan.LinksListBoxControl.Controls.ListBoxControl;
    #endregion

    public partial class MainPage : UserControl, ILogReporter
    {
        /// <summary>
        /// Subscribers receive each LogInfo that DoLog is given, with this page as the event
        /// sender.
        /// </summary>
        public event EventHandler<LoggerEventArgs> OnLogReady;

        /// <summary>
        /// Static, so one value is shared by every MainPage instance rather than kept per page.
        /// </summary>
        private static bool IsOnline { get; set; }

        /// <summary>
        /// Private, so only MainPage code can set which playlist node is active.
        /// </summary>
        private TreeItem ActivePlaylist { get; set; }

        /// <summary>
        /// Wraps info in a new LoggerEventArgs and raises OnLogReady through the IfNotNull
        /// extension rather than invoking the delegate directly.
        /// </summary>
        private void DoLog(LogInfo info)
        {
            OnLogReady.IfNotNull(handler => handler(this, new LoggerEventArgs(info)));
        }
    }
}
