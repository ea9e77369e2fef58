/*
 * Exposes the protected click handling so code can trigger a user-style click.
 */
using System.Windows.Controls;
namespace Zaldalin.Lanbevik.Playerapp.Host.Helpers
{
    public class NavigationHyperlink : HyperlinkButton
    {
        public void ClickMe()
        {
            OnClick();
        }

       
    }
}
