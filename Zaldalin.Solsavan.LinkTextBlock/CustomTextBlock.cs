using System;
using System.Windows.Controls;

namespace Zaldalin.Solsavan.LinkTextBlock.Controls
{
    /// <summary>
    /// A text block that acts as a link: a left click on it raises LinkClick.
    /// </summary>
    public class CustomTextBlock : Control
    {
        public event EventHandler<LinkClickEventArgs> LinkClick;

        public CustomTextBlock()
        {
            MouseLeftButtonUp += (sender, e) =>
            {
                if (LinkClick != null)
                {
                    LinkClick(this, new LinkClickEventArgs());
                }
            };
        }
    }
}
