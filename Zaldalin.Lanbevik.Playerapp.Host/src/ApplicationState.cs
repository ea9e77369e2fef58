using Zaldalin.Solsavan.CustomTreeView;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    /// <summary>
    /// The library tree's shared state: its home node, the kind of the node selected and whether
    /// download and share are offered for it.
    /// </summary>
    public static class LibraryInformation
    {
        public static TreeItem HomeTreeViewItem { get; set; }
        public static TreeItem.Type SelectedTreeItemCategory { get; set; }
        public static bool DownloadAndShareEnable { get; set; }
    }

    /// <summary>
    /// The playlist shown: the details of its node and the index of the last active playlist.
    /// </summary>
    public static class Playlist
    {
        public static PlaylistDetails PlaylistNodeType { get; set; }
        public static int m_lastActivePlaylist;
    }

    /// <summary>
    /// The details of a playlist node (none until a playlist is shown).
    /// </summary>
    public class PlaylistDetails
    {
    }

    /// <summary>
    /// The tree nodes of the pages before and after the one shown.
    /// </summary>
    public static class Pagination
    {
        public static TreeItem NextPageNode { get; set; }
        public static TreeItem PreviousPageNode { get; set; }
    }

    /// <summary>
    /// The radio's first screen, chosen by the radio asked for.
    /// </summary>
    public static class RadioParameters
    {
        public static RadioInitialScreenBasedOnRadioID RadioInitialScreenDetails { get; set; }
    }

    /// <summary>
    /// The details of the radio's first screen (none until a radio is asked for).
    /// </summary>
    public class RadioInitialScreenBasedOnRadioID
    {
    }

    /// <summary>
    /// The portal's search results: how many of them are being downloaded (0 shows no download marks).
    /// </summary>
    public static class SearchResult
    {
        public static int SearchResultsDownloadState { get; set; }
    }
}
