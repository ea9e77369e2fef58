using System;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects
{
    /// <summary>
    /// A message box's buttons and the answer it reports (Yes or No, told apart by type).
    /// </summary>
    public class PopupMessageBoxButton
    {
        public enum PopupMessageBoxButtons { YesCancel, OkCancel, OKCancel = OkCancel }

        public class PopupMessageBoxResult : EventArgs
        {
            public class Yes : PopupMessageBoxResult { }
            public class No : PopupMessageBoxResult { }
        }
    }
}
