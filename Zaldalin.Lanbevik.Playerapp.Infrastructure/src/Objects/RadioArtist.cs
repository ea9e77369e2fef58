using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.SilverlightMediaFramework.Core.Media;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects
{
    /// <summary>
    /// A radio's artist as the radio answer gives it, with the station's tracks once loaded.
    /// </summary>
    public class RadioArtist
    {
        public long ArtistId { get; set; }
        public string ArtistName { get; set; }
        public string ArtistImageURL { get; set; }
        public string ArtistBiography { get; set; }
        public string ArtistBiographyURL { get; set; }
        public ObservableCollection<RadioVisited> SuggestedArtists { get; set; }
        public string RadioURL { get; set; }
        public string InputParameter { get; set; }
        public List<PlaylistItem> Tracks { get; set; }

        /// <summary>
        /// The artist's name under the name the radio cache looks it up by.
        /// </summary>
        public string RadioArtistNameColumn { get { return ArtistName; } set { ArtistName = value; } }
    }
}
