namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects
{
    /// <summary>
    /// The values substituted into the search and ad addresses. The search term has three names.
    /// </summary>
    public enum ReplaceableTokens
    {
        TERM, ALBUM, ARTIST, GENRE, TRACK,
        SearchText = TERM,
        TOKEN_SEARCHTERM = TERM
    }
}
