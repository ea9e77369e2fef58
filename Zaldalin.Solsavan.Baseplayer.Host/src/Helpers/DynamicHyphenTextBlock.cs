/*
 * Shows a string in an inner TextBlock only while both PrefixText and SuffixText are non-empty,
 * and collapses the whole control otherwise. Each dependency property's static callback forwards
 * to a protected virtual instance method, so subclasses can extend the reaction. Text, PrefixText
 * and SuffixText changes all go through CheckVisibility, the only place after construction where
 * Text is copied into the block. Prefix and suffix are never displayed; they only gate it.
 * TextStyle is copied straight to the inner block.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zaldalin.Solsavan.Baseplayer.Host.Helpers
{
    
    public class DynamicHyphenTextBlock : ContentControl
    {
        /// <summary>
        /// Created in the constructor and set as Content, so it exists before any property callback
        /// can run.
        /// </summary>
        private TextBlock textBlock;

        /// <summary>
        /// Default null; the callback runs only when the value actually changes, so setting the
        /// same string again does nothing.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
        typeof(string),
        typeof(DynamicHyphenTextBlock),
        new PropertyMetadata(null, OnTextChanged));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void OnTextChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((DynamicHyphenTextBlock)d).
                OnTextChanged(e);
        }

        protected virtual void OnTextChanged(DependencyPropertyChangedEventArgs e)
        {
            // The inner TextBlock shows the new value at once when prefix and suffix are set.
            CheckVisibility();
            // Remeasure after the text change, since the displayed text and hence the size may
            // differ.
            InvalidateMeasure();
        }

        public static readonly DependencyProperty PrefixTextProperty = DependencyProperty.Register("PrefixText",
        typeof(string),
        typeof(DynamicHyphenTextBlock),
        new PropertyMetadata(null, OnPrefixTextChanged));

        public string PrefixText
        {
            get { return (string)GetValue(PrefixTextProperty); }
            set { SetValue(PrefixTextProperty, value); }
        }

        private static void OnPrefixTextChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((DynamicHyphenTextBlock)d).
                OnPrefixTextChanged(e);
        }

        protected virtual void OnPrefixTextChanged(DependencyPropertyChangedEventArgs e)
        {
            CheckVisibility();
        }

        public static readonly DependencyProperty SuffixTextProperty = DependencyProperty.Register("SuffixText",
        typeof(string),
        typeof(DynamicHyphenTextBlock),
        new PropertyMetadata(null, OnSuffixTextChanged));

        public string SuffixText
        {
            get { return (string)GetValue(SuffixTextProperty); }
            set { SetValue(SuffixTextProperty, value); }
        }

        private static void OnSuffixTextChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((DynamicHyphenTextBlock)d).
                OnSuffixTextChanged(e);
        }

        protected virtual void OnSuffixTextChanged(DependencyPropertyChangedEventArgs e)
        {
            CheckVisibility();
        }

        public static readonly DependencyProperty TextStyleProperty = DependencyProperty.Register("TextStyle",
        typeof(Style),
        typeof(DynamicHyphenTextBlock),
        new PropertyMetadata(null, OnTextStyleChanged));

        public Style TextStyle
        {
            get { return (Style)GetValue(TextStyleProperty); }
            set { SetValue(TextStyleProperty, value); }
        }

        private static void OnTextStyleChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((DynamicHyphenTextBlock)d).
                OnTextStyleChanged(e);
        }

        protected virtual void OnTextStyleChanged(DependencyPropertyChangedEventArgs e)
        {
            // A null TextStyle clears the inner block's style.
            textBlock.Style = TextStyle;
            InvalidateMeasure();
        }

        public DynamicHyphenTextBlock()
        {
            textBlock = new TextBlock();
            Content = textBlock;
            // Text still holds its null default here, so the block starts empty.
            textBlock.Text = Text;
        }

        public void CheckVisibility()
        {
            // Example: PrefixText "(" and SuffixText ")" make the control visible and copy Text
            // in. If SuffixText then becomes empty, the control collapses and the block keeps
            // whatever text it last had.
            if (string.IsNullOrEmpty(PrefixText) || string.IsNullOrEmpty(SuffixText))
            {
                Visibility = Visibility.Collapsed;
            }
            else
            {
                 textBlock.Text = Text;
                Visibility = Visibility.Visible;
            }
        }
        
    }
}
