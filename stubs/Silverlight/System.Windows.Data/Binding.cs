// Stand-in for the Silverlight runtime (System.Windows.Data): a binding of an element's property to a
// property of a source object. The value is copied from the source when the binding is set and back to
// the source on UpdateSource; an exception the source throws is, with ValidatesOnExceptions, the
// element's validation error (recorded as the control's "InvalidUnfocused" state, "Valid" once cleared).
using System.Reflection;
using System.Windows.Controls;

namespace System.Windows.Data
{
    public enum BindingMode
    {
        OneWay = 1,
        OneTime = 2,
        TwoWay = 3
    }

    public class Binding
    {
        public Binding()
        {
            Mode = BindingMode.OneWay;
        }

        public Binding(string path)
            : this()
        {
            Path = new PropertyPath(path);
        }

        public PropertyPath Path { get; set; }
        public BindingMode Mode { get; set; }
        public object Source { get; set; }
        public bool NotifyOnValidationError { get; set; }
        public bool ValidatesOnExceptions { get; set; }
    }

    /// <summary>
    /// One binding set on one element's property.
    /// </summary>
    public class BindingExpression
    {
        private readonly FrameworkElement _target;
        private readonly DependencyProperty _property;

        internal BindingExpression(FrameworkElement target, DependencyProperty property, Binding binding)
        {
            _target = target;
            _property = property;
            ParentBinding = binding;
        }

        public Binding ParentBinding { get; private set; }

        /// <summary>
        /// The source object: the binding's Source, else the element's DataContext.
        /// </summary>
        public object DataItem
        {
            get { return ParentBinding.Source ?? _target.DataContext; }
        }

        private PropertyInfo SourceProperty
        {
            get { return DataItem == null || ParentBinding.Path == null ? null : DataItem.GetType().GetProperty(ParentBinding.Path.Path); }
        }

        /// <summary>
        /// Copies the source's value to the element.
        /// </summary>
        internal void UpdateTarget()
        {
            PropertyInfo property = SourceProperty;
            if (property != null)
            {
                _target.SetValue(_property, property.GetValue(DataItem));
            }
        }

        /// <summary>
        /// Writes the element's value to the source (two-way bindings only).
        /// </summary>
        public void UpdateSource()
        {
            PropertyInfo property = SourceProperty;
            if (property == null || ParentBinding.Mode != BindingMode.TwoWay)
            {
                return;
            }
            try
            {
                property.SetValue(DataItem, _target.GetValue(_property));
                ValidationState("Valid");
            }
            catch (TargetInvocationException e)
            {
                if (!ParentBinding.ValidatesOnExceptions)
                {
                    throw e.InnerException;
                }
                ValidationState("InvalidUnfocused");
            }
        }

        private void ValidationState(string state)
        {
            var control = _target as Control;
            if (control != null)
            {
                VisualStateManager.GoToState(control, state, false);
            }
        }
    }
}
