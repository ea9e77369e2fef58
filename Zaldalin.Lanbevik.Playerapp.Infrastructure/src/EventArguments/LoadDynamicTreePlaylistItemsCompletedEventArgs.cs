/*
 * Carries the result of loading a dynamic tree playlist's items: either an exception handed to the
 * base class, or the loaded tree item.
 */
using Zaldalin.Solsavan.CustomTreeView;
using Zaldalin.Lanbevik.Playerapp.Infrastructure;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Microsoft.SilverlightMediaFramework.Core.Media;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    public class LoadDynamicTreePlaylistItemsCompletedEventArgs : BaseEventArgs
    {
        public TreeItem PlaylistTreeitem { get; set; }
        public LoadDynamicTreePlaylistItemsCompletedEventArgs(System.Exception e) : base(e) { }

        /// <summary>
        /// Success path: the base class's parameterless constructor runs implicitly, so no
        /// exception is passed.
        /// </summary>
        public LoadDynamicTreePlaylistItemsCompletedEventArgs(TreeItem playlistTreeitem)
        {
            PlaylistTreeitem = playlistTreeitem;
        }
    }
}
