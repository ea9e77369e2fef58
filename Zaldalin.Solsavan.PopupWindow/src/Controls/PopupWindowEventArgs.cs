/*
 * Event data for popup windows: an EventArgs carrying the popup's title and its result, both fixed
 * at construction through private setters. A holder class beside it supplies a localized popup
 * title string through a static field.
 */
using System;

namespace Zaldalin.Solsavan.PopupWindow.Controls
{
    public class PopupWindowEventArgs : EventArgs
    {
        private string _popupWindowTitle;
        public string PopupWindowTitle
        {
            get { return _popupWindowTitle; }
            private set { _popupWindowTitle = value; }
        }

        private PopupWindowResultType _popupWindowResult;
        public PopupWindowResultType PopupWindowResult
        {
            get { return _popupWindowResult; }
            private set { _popupWindowResult = value; }
        }

        /// <summary>
        /// The result defaults to PopupWindowResultType.None when a caller passes only a title.
        /// </summary>
        public PopupWindowEventArgs(string popupWindowTitle, PopupWindowResultType popupWindowResult = PopupWindowResultType.None)
        {
            PopupWindowTitle = popupWindowTitle;
            PopupWindowResult = popupWindowResult;
        }
    }

    public class PopupWindowTitles
    {
        public static string ReportABug = Resource.LanguageResources.ApplicationStrings.ReportaBugText;

        public PopupWindowTitles()
        {
        }
    }
}
