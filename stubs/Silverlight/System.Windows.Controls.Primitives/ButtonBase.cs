// Stand-in for the Silverlight runtime (System.Windows.Controls.Primitives): buttons. A click (the left
// mouse button, or the launcher's click through PerformClick) raises Click only while the button is
// enabled; a toggle button changes IsChecked first and raises Checked, Unchecked or Indeterminate.
using System.Windows.Input;

namespace System.Windows.Controls.Primitives
{
    public abstract class ButtonBase : ContentControl
    {
        public static readonly DependencyProperty ClickModeProperty = DependencyProperty.Register("ClickMode", typeof(ClickMode), typeof(ButtonBase), new PropertyMetadata(ClickMode.Release));
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ButtonBase), null);
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ButtonBase), null);

        public event RoutedEventHandler Click;

        public ClickMode ClickMode
        {
            get { return (ClickMode)GetValue(ClickModeProperty); }
            set { SetValue(ClickModeProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public bool IsPressed { get; private set; }

        /// <summary>
        /// Raises Click, then runs the command if it can run.
        /// </summary>
        protected virtual void OnClick()
        {
            Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            var command = Command;
            if (command != null && command.CanExecute(CommandParameter))
            {
                command.Execute(CommandParameter);
            }
        }

        /// <summary>
        /// The launcher's click: clicks when the button is enabled; false when it is not.
        /// </summary>
        internal bool PerformClick()
        {
            if (!IsEnabled)
            {
                return false;
            }
            OnClick();
            return true;
        }

        /// <summary>
        /// The button handles the left button itself (its own MouseLeftButtonDown/Up handlers are not
        /// called, as in Silverlight): pressing and releasing clicks it.
        /// </summary>
        internal override void OnMouseButton(bool left, bool down, MouseButtonEventArgs e)
        {
            if (!left || !IsEnabled)
            {
                base.OnMouseButton(left, down, e);
                return;
            }
            e.Handled = true;
            if (down)
            {
                IsPressed = true;
                if (ClickMode == ClickMode.Press)
                {
                    OnClick();
                }
                return;
            }
            bool pressed = IsPressed;
            IsPressed = false;
            if (pressed && ClickMode == ClickMode.Release)
            {
                OnClick();
            }
        }
    }

    public enum ClickMode
    {
        Release,
        Press,
        Hover
    }

    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false, IsCheckedChanged));
        public static readonly DependencyProperty IsThreeStateProperty = DependencyProperty.Register("IsThreeState", typeof(bool), typeof(ToggleButton), null);

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;
        public event RoutedEventHandler Indeterminate;

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public bool IsThreeState
        {
            get { return (bool)GetValue(IsThreeStateProperty); }
            set { SetValue(IsThreeStateProperty, value); }
        }

        protected override void OnClick()
        {
            OnToggle();
            base.OnClick();
        }

        /// <summary>
        /// Unchecked to checked, checked to indeterminate (three-state) or unchecked, indeterminate to unchecked.
        /// </summary>
        protected internal virtual void OnToggle()
        {
            IsChecked = IsChecked == false ? true : IsChecked == true && IsThreeState ? (bool?)null : false;
        }

        protected virtual void OnChecked(RoutedEventArgs e)
        {
            Checked?.Invoke(this, e);
        }

        protected virtual void OnUnchecked(RoutedEventArgs e)
        {
            Unchecked?.Invoke(this, e);
        }

        protected virtual void OnIndeterminate(RoutedEventArgs e)
        {
            Indeterminate?.Invoke(this, e);
        }

        private static void IsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (ToggleButton)d;
            var args = new RoutedEventArgs { OriginalSource = button };
            var value = (bool?)e.NewValue;
            if (value == true)
            {
                button.OnChecked(args);
            }
            else if (value == false)
            {
                button.OnUnchecked(args);
            }
            else
            {
                button.OnIndeterminate(args);
            }
        }
    }
}
