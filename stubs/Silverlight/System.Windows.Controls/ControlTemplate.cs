// Stand-in for the Silverlight runtime (System.Windows.Controls): a control's template and an items
// control's panel template, kept as XAML and instantiated when applied.
namespace System.Windows.Controls
{
    public sealed class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }

    public sealed class ItemsPanelTemplate : FrameworkTemplate
    {
    }
}
