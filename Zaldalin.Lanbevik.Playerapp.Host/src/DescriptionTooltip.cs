using System.Windows.Controls;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    /// <summary>
    /// The playlist description's tooltip holder: its ToolTip is the description, which may open a
    /// second level with more detail unless Disable2ndLevel is set.
    /// </summary>
    public class DescriptionTooltip : ContentControl
    {
        public DescriptionTooltip()
        {
            ToolTip = new DescriptionToolTip();
            ToolTipService.SetToolTip(this, ToolTip);
        }

        public DescriptionToolTip ToolTip { get; private set; }
    }

    /// <summary>
    /// A description tooltip.
    /// </summary>
    public class DescriptionToolTip : ToolTip
    {
        public bool Disable2ndLevel { get; set; }
    }
}
