using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// The portal's sign-in form was sent.
    /// </summary>
    public class ParseSigninCommandCompletedEventArgs : CommandParseCompletedEventArgs
    {
        public ParseSigninCommandCompletedEventArgs(CommandDescriptor command)
            : base(command)
        {
        }
    }
}
