// Stand-in for the Silverlight runtime's InkPresenter (System.Windows.Controls): a canvas that shows ink
// strokes. No strokes are kept or drawn; it lays out its children as a Canvas does.
namespace System.Windows.Controls
{
    /// <summary>
    /// A canvas for ink; here only the canvas.
    /// </summary>
    public class InkPresenter : Canvas
    {
    }
}
