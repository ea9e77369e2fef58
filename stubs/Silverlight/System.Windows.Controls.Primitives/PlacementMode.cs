// Stand-in for the Silverlight runtime (System.Windows.Controls.Primitives): where a popup or
// tooltip opens relative to its target.
namespace System.Windows.Controls.Primitives
{
    /// <summary>
    /// Placement of a popup or tooltip relative to its target.
    /// </summary>
    public enum PlacementMode
    {
        Bottom,
        Right,
        Mouse,
        Left,
        Top
    }
}
