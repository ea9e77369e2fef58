using System.Windows;
using System.Windows.Controls;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    /// <summary>
    /// The pointer to the user guide on the main window: shown while its animation plays
    /// (PlayAnimation), gone once the guide has been offered.
    /// </summary>
    public class UserGuidePointer : ContentControl
    {
        private bool _playAnimation = true;

        public bool PlayAnimation
        {
            get { return _playAnimation; }
            set
            {
                _playAnimation = value;
                Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
