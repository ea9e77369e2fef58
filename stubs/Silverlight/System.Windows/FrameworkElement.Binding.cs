// Stand-in for the Silverlight runtime (System.Windows): the bindings set on an element's properties.
using System.Collections.Generic;
using System.Windows.Data;

namespace System.Windows
{
    public abstract partial class FrameworkElement
    {
        private Dictionary<DependencyProperty, BindingExpression> _bindings;

        /// <summary>
        /// Binds the property; the source's value is copied to it at once.
        /// </summary>
        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            var expression = new BindingExpression(this, dp, binding);
            (_bindings ?? (_bindings = new Dictionary<DependencyProperty, BindingExpression>()))[dp] = expression;
            expression.UpdateTarget();
            return expression;
        }

        /// <summary>
        /// The binding set on the property, or null.
        /// </summary>
        public BindingExpression GetBindingExpression(DependencyProperty dp)
        {
            BindingExpression expression = null;
            if (_bindings != null)
            {
                _bindings.TryGetValue(dp, out expression);
            }
            return expression;
        }
    }
}
