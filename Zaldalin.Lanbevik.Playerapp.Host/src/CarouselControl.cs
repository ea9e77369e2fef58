using System;
using System.Windows.Controls;
using System.Windows.Input;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    /// <summary>
    /// The "what's new" carousel: a click on it asks for the what's-new page (OpenWhatsNewPage).
    /// </summary>
    public class CarouselControl : ContentControl
    {
        public event EventHandler OpenWhatsNewPage;

        public CarouselControl()
        {
            MouseLeftButtonUp += (s, e) => OpenWhatsNewPage.IfNotNull(i => i(this, EventArgs.Empty));
        }
    }
}
