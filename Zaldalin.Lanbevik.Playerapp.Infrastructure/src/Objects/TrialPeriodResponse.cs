namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects
{
    /// <summary>
    /// The trial server's answer: whether the free trial is running, and the days left.
    /// </summary>
    public class TrialPeriodResponse
    {
        public enum TrialPeriodResponseStatus { Tiral_Active, Finish, success = Tiral_Active, Denied = Finish }

        public TrialPeriodResponseStatus Status { get; set; }
        public int ReminingDays { get; set; }
        public string Message { get; set; }
    }
}
