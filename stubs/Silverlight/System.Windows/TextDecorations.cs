// Stand-in for the Silverlight runtime (System.Windows): the text decorations a TextBlock takes; only
// the underline exists, and null means none. Nothing is drawn.
namespace System.Windows
{
    /// <summary>
    /// A set of text decorations.
    /// </summary>
    public sealed class TextDecorationCollection
    {
        internal TextDecorationCollection()
        {
        }
    }

    public static class TextDecorations
    {
        /// <summary>
        /// The underline decoration.
        /// </summary>
        public static readonly TextDecorationCollection Underline = new TextDecorationCollection();
    }
}
