/*
 * Shows validation on any element by binding its Tag two-way to a CustomValidatorTextBox holding
 * the message, then toggling that object's flag and pushing the binding back to its source.
 * SetValidation must run first, because the raise and clear methods return quietly when the
 * element has no Tag binding.
 */
using System;
using System.Windows;
using System.Windows.Data;
namespace Zaldalin.Lanbevik.Playerapp.Host.Helpers
{
    public static class TextBoxExtensions
    {
        public static void SetValidation(this FrameworkElement frameworkElement, string message)
        {
            var customValidatorTextBox = new CustomValidatorTextBox(message);
            // NotifyOnValidationError with ValidatesOnExceptions turns an exception from the
            // source setter into a validation error on the element.
            var binding = new Binding("ValidationError")
            {
                Mode = BindingMode.TwoWay,
                NotifyOnValidationError = true,
                ValidatesOnExceptions = true,
                Source = customValidatorTextBox
            };
            frameworkElement.SetBinding(FrameworkElement.TagProperty, binding);
        }

        public static void RaiseValidationError(this FrameworkElement frameworkElement)
        {
            var bindingExpression = frameworkElement.GetBindingExpression(FrameworkElement.TagProperty);
            if (bindingExpression == null) return;
            var validationError = (CustomValidatorTextBox) bindingExpression.DataItem;
            validationError.ShowErrorMessage = true;
            // Writing Tag back into ValidationError is what lets the validator report the changed
            // flag.
            bindingExpression.UpdateSource();
        }

        public static void ClearValidationError(this FrameworkElement frameworkElement)
        {
            var bindingExpression = frameworkElement.GetBindingExpression(FrameworkElement.TagProperty);
            if (bindingExpression == null) return;
            var validationError = (CustomValidatorTextBox)bindingExpression.DataItem;
            validationError.ShowErrorMessage = false;
            bindingExpression.UpdateSource();
        }

        public static void SafeInvoke(this Action action)
        {
            // Skips a null delegate instead of throwing.
            if (action != null) action();
        }
    }
}
