using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// The portal's sign-up form was sent.
    /// </summary>
    public class ParseSignupCommandCompletedEventArgs : CommandParseCompletedEventArgs
    {
        public ParseSignupCommandCompletedEventArgs(CommandDescriptor command)
            : base(command)
        {
        }
    }
}
