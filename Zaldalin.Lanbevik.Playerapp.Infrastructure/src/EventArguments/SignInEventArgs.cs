/*
 * Passes the sign-in form's values to handlers as one SignInData object, stored as given with no
 * copying or validation.
 */
using System;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// The sign-in form's fields.
    /// </summary>
    public class SignInEventArgs : EventArgs
    {
        public SignInData Fields { get; private set; }

        public SignInEventArgs(SignInData fields)
        {
            Fields = fields;
        }
    }
}
