namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Enums
{
    /// <summary>
    /// A notification's kind: a message with OK, or a question whose OK downloads the media it
    /// carries. The callers' other spellings are in Objects.NotificationType.
    /// </summary>
    public enum LanbevikNotificationType
    {
        Error = 1,
        YesNoDownloadMediaWithAds = 2,
        YesNoDownloadMediaNoAds = 3
    }
}
