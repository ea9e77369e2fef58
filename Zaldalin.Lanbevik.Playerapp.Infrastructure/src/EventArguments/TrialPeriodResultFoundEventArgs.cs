/*
 * Wraps the trial server's parsed answer for handlers. Only this constructor exists, and it stores
 * the response as given, so the response is null if the caller passes null.
 */
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// The trial server's answer.
    /// </summary>
    public class TrialPeriodResultFoundEventArgs : BaseEventArgs
    {
        public TrialPeriodResponse TrialPeriodResponse { get; private set; }

        public TrialPeriodResultFoundEventArgs(TrialPeriodResponse response)
        {
            TrialPeriodResponse = response;
        }
    }
}
