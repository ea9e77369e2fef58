namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects
{
    /// <summary>
    /// An ad region's page: its address, the arguments taken from the playing track, and its size
    /// (0 keeps the region's own).
    /// </summary>
    public class Advertisement
    {
        public enum Regions { Right, Bottom }

        public Regions Region { get; set; }
        public string Source { get; set; }
        public QueryArguments Arguments { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }

        /// <summary>
        /// The playing track's album, artist, genre and title.
        /// </summary>
        public static QueryArguments TrackArguments()
        {
            return new QueryArguments { { "album", ReplaceableTokens.ALBUM }, { "artist", ReplaceableTokens.ARTIST }, { "genre", ReplaceableTokens.GENRE }, { "track", ReplaceableTokens.TRACK } };
        }
    }
}
