// Stand-in for the Silverlight SDK's AutoCompleteBox (System.Windows.Controls.Input): a text box with a
// drop-down of suggestions. Nothing is drawn; the drop-down is its IsDropDownOpen flag.
using System.Collections;

namespace System.Windows.Controls
{
    /// <summary>
    /// A text box whose suggestions (ItemsSource) show in a drop-down; opening and closing the
    /// drop-down raise DropDownOpened and DropDownClosed.
    /// </summary>
    public class AutoCompleteBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(AutoCompleteBox), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(AutoCompleteBox), null);
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(AutoCompleteBox), new PropertyMetadata(false, IsDropDownOpenChanged));
        public static readonly DependencyProperty IsTextCompletionEnabledProperty = DependencyProperty.Register("IsTextCompletionEnabled", typeof(bool), typeof(AutoCompleteBox), new PropertyMetadata(false));

        public event RoutedPropertyChangedEventHandler<bool> DropDownOpened;
        public event RoutedPropertyChangedEventHandler<bool> DropDownClosed;

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        public bool IsTextCompletionEnabled
        {
            get { return (bool)GetValue(IsTextCompletionEnabledProperty); }
            set { SetValue(IsTextCompletionEnabledProperty, value); }
        }

        /// <summary>
        /// The suggestions for the text are in (ItemsSource): the drop-down opens when there are any.
        /// </summary>
        public void PopulateComplete()
        {
            IsDropDownOpen = ItemsSource != null && ItemsSource.GetEnumerator().MoveNext();
        }

        private static void IsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (AutoCompleteBox)d;
            var args = new RoutedPropertyChangedEventArgs<bool>((bool)e.OldValue, (bool)e.NewValue) { OriginalSource = box };
            ((bool)e.NewValue ? box.DropDownOpened : box.DropDownClosed)?.Invoke(box, args);
        }
    }
}
