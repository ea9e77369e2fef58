using System;

namespace Zaldalin.Solsavan.LinkTextBlock
{
    /// <summary>
    /// Raised by CustomTextBlock when its link is clicked.
    /// </summary>
    public class LinkClickEventArgs : EventArgs
    {
    }
}
