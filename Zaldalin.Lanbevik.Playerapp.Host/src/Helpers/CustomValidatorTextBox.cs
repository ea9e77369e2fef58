using System.ComponentModel.DataAnnotations;

namespace Zaldalin.Lanbevik.Playerapp.Host.Helpers
{
    /// <summary>
    /// The source of an element's validation binding (TextBoxExtensions.SetValidation): while
    /// ShowErrorMessage is set, writing ValidationError throws with the message, which the binding
    /// (ValidatesOnExceptions) reports as the element's validation error.
    /// </summary>
    public class CustomValidatorTextBox
    {
        private readonly string _message;

        public CustomValidatorTextBox(string message)
        {
            _message = message;
        }

        public bool ShowErrorMessage { get; set; }

        public object ValidationError
        {
            get { return null; }
            set
            {
                if (ShowErrorMessage)
                {
                    throw new ValidationException(_message);
                }
            }
        }
    }
}
