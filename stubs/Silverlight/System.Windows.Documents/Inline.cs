// Stand-in for the Silverlight runtime (System.Windows.Documents): the runs and line breaks of a
// TextBlock's text, as plain values.
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Documents
{
    public abstract class TextElement : DependencyObject
    {
        public double FontSize { get; set; }
        public Brush Foreground { get; set; }
    }

    public abstract class Inline : TextElement
    {
    }

    [ContentProperty("Text")]
    public sealed class Run : Inline
    {
        public string Text { get; set; }
    }

    public sealed class LineBreak : Inline
    {
    }

    /// <summary>
    /// A TextBlock's inlines; each change gives the TextBlock its text again.
    /// </summary>
    public sealed class InlineCollection : PresentationFrameworkCollection<Inline>
    {
        internal InlineCollection()
        {
        }

        internal Action Changed { get; set; }

        /// <summary>
        /// Adds the text as a run.
        /// </summary>
        public void Add(string text)
        {
            Add(new Run { Text = text });
        }

        protected override void InsertItem(int index, Inline item)
        {
            base.InsertItem(index, item);
            Changed?.Invoke();
        }

        protected override void SetItem(int index, Inline item)
        {
            base.SetItem(index, item);
            Changed?.Invoke();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            Changed?.Invoke();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            Changed?.Invoke();
        }
    }
}
