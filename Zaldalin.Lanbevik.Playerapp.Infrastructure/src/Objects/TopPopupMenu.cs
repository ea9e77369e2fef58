/*
 * Constant titles for the top menus, nested as TopPopupMenu.FileMenu.Titles so callers name them
 * by path. Because they are const, the strings are copied into calling assemblies at compile time,
 * and changing one means rebuilding them. The constant name and its text do not always match: Edit
 * holds "Rename", and CreateNew holds only "New".
 */
namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects
{
    /// <summary>
    /// The top menus' item titles.
    /// </summary>
    public static class TopPopupMenu
    {
        public static class FileMenu
        {
            public static class Titles
            {
                public const string Search = "Search";
                public const string AllAvailableMusic = "All Available Music";
                public const string WhatNew = "What's New";
                public const string MyLanbevik = "My Lanbevik";
                public const string Charts = "Charts";
                public const string Sharelist = "Sharelists";
                /// <summary>
                /// Same text as Sharelist above, so a title string alone cannot show which of the
                /// two constants it came from, and code that matches a clicked item's text treats
                /// them alike.
                /// </summary>
                public const string Sharelists = "Sharelists";
                public const string Support = "Support";
                public const string Exit = "Exit";
                public const string CreateNew = "New";
                public const string CreateNewPlaylist = "New Playlist";
                public const string CreateNewSharelist = "New Sharelist";
                public const string AddtoLibrary = "Add to Library";
                public const string Edit = "Rename";
                public const string Refresh = "Refresh";
                public const string Delete = "Delete";
                public const string Settings = "Settings";
                public const string FAQs = "FAQs";
                public const string AboutLanbevik = "About Lanbevik";
                public const string UserGuide = "User Guide";
            }
        }
    }
}
