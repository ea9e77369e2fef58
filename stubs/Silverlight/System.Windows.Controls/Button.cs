// Stand-in for the Silverlight runtime (System.Windows.Controls): the button kinds. A hyperlink button
// with a NavigateUri prints the navigation the browser would make; radio buttons of one group (same
// GroupName, or same parent when none) uncheck each other.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls
{
    public class Button : ButtonBase
    {
    }

    public class HyperlinkButton : ButtonBase
    {
        public static readonly DependencyProperty NavigateUriProperty = DependencyProperty.Register("NavigateUri", typeof(Uri), typeof(HyperlinkButton), null);
        public static readonly DependencyProperty TargetNameProperty = DependencyProperty.Register("TargetName", typeof(string), typeof(HyperlinkButton), null);

        public Uri NavigateUri
        {
            get { return (Uri)GetValue(NavigateUriProperty); }
            set { SetValue(NavigateUriProperty, value); }
        }

        public string TargetName
        {
            get { return (string)GetValue(TargetNameProperty); }
            set { SetValue(TargetNameProperty, value); }
        }

        /// <summary>
        /// Raises Click, then "navigates" to NavigateUri: printed, as no browser is here.
        /// </summary>
        protected override void OnClick()
        {
            base.OnClick();
            if (NavigateUri != null)
            {
                Console.WriteLine("[Navigate] " + NavigateUri.OriginalString + (string.IsNullOrEmpty(TargetName) ? string.Empty : " (" + TargetName + ")"));
            }
        }
    }

    public class CheckBox : ToggleButton
    {
    }

    public class RadioButton : ToggleButton
    {
        public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register("GroupName", typeof(string), typeof(RadioButton), null);

        private static readonly List<WeakReference<RadioButton>> _all = new List<WeakReference<RadioButton>>();

        public RadioButton()
        {
            lock (_all)
            {
                _all.RemoveAll(w => !w.TryGetTarget(out _));
                _all.Add(new WeakReference<RadioButton>(this));
            }
        }

        public string GroupName
        {
            get { return (string)GetValue(GroupNameProperty); }
            set { SetValue(GroupNameProperty, value); }
        }

        /// <summary>
        /// A click only checks a radio button.
        /// </summary>
        protected internal override void OnToggle()
        {
            IsChecked = true;
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            List<RadioButton> others;
            lock (_all)
            {
                others = _all.Select(w => w.TryGetTarget(out var b) ? b : null).Where(b => b != null && b != this && InGroup(b)).ToList();
            }
            foreach (var other in others.Where(o => o.IsChecked == true))
            {
                other.IsChecked = false;
            }
            base.OnChecked(e);
        }

        private bool InGroup(RadioButton other)
        {
            return string.IsNullOrEmpty(GroupName) ? string.IsNullOrEmpty(other.GroupName) && other.Parent != null && other.Parent == Parent : other.GroupName == GroupName;
        }
    }
}
