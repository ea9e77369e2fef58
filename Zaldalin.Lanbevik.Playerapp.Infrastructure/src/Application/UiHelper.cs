using System.Windows;
using System.Windows.Controls;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure
{
    /// <summary>
    /// The main window's shared elements and layout helpers.
    /// </summary>
    public static class UiHelper
    {
        public static UIElement ApplicationInkPresenter { get; set; }
        public static object PlaylistRenameTemplate { get; set; }
        public static bool renameSuccess;

        /// <summary>
        /// The elements the sign-in and sign-out screens switch.
        /// </summary>
        public static class PlayerLayoutControls
        {
            public static UIElement GridSigninSignup { get; set; }
        }

        /// <summary>
        /// Places an element at x, y on its canvas.
        /// </summary>
        public static void SetLocation(UIElement element, int x, int y)
        {
            Canvas.SetLeft(element, x);
            Canvas.SetTop(element, y);
        }

        /// <summary>
        /// Shows the sign-in and sign-up grid.
        /// </summary>
        public static void SignoutToLoginScreen()
        {
            if (PlayerLayoutControls.GridSigninSignup != null)
            {
                PlayerLayoutControls.GridSigninSignup.Visibility = Visibility.Visible;
            }
        }
    }
}
