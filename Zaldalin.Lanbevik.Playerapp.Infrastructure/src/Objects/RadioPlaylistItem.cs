using Microsoft.SilverlightMediaFramework.Core.Media;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects
{
    /// <summary>
    /// A radio station's track; CallBackId tells the station's tracks apart.
    /// </summary>
    public class RadioPlaylistItem : PlaylistItem
    {
        public string CallBackId { get; set; }
    }
}
