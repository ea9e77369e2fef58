using System;
using System.Collections.Generic;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// The portal's suggestions for a typed term, or the error.
    /// </summary>
    public class GetSuggestionsFromServerCompletedEventArgs : BaseEventArgs
    {
        public List<string> Suggestions { get; private set; }

        public GetSuggestionsFromServerCompletedEventArgs(List<string> suggestions)
        {
            Suggestions = suggestions;
        }

        public GetSuggestionsFromServerCompletedEventArgs(Exception error)
            : base(error)
        {
        }
    }
}
