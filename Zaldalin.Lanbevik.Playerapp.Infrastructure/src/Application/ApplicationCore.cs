/*
 * Holds process-wide values as static properties that any code may read or overwrite. No defaults
 * are set, so the strings start as null and the flags as false.
 */
namespace Zaldalin.Lanbevik.Playerapp.Infrastructure
{
    /// <summary>
    /// The application's session state.
    /// </summary>
    public static class ApplicationCore
    {
        public static string AccessToken { get; set; }
        public static bool IsPopupMenuOpen { get; set; }
        public static string ManualLinkTerm { get; set; }
        public static bool RadioLoadedInLeftTree { get; set; }
    }
}
