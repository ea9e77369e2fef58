// Stand-in for the Silverlight Media Framework (Microsoft.SilverlightMediaFramework.Core.Media): a
// playlist item with the customised build's members (artist, album, DRM and local-file fields), its
// chapters, marker resource and advertisements, and why the current item changed. Plain values.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Media;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;

namespace Microsoft.SilverlightMediaFramework.Core.Media
{
    public class PlaylistItem
    {
        public PlaylistItem()
        {
            DeliveryMethod = DeliveryMethods.ProgressiveDownload;
            AspectRatioWidth = double.NaN;
            AspectRatioHeight = double.NaN;
            VideoStretchMode = Stretch.Uniform;
            Chapters = new ObservableCollection<Chapter>();
            InterstitialAdvertisements = new List<Advertisement>();
            LocalFilePath = string.Empty;
            IsAvailable = true;
        }

        public Uri MediaSource { get; set; }
        public DeliveryMethods DeliveryMethod { get; set; }
        public Uri ThumbSource { get; set; }
        public string Title { get; set; }
        public TimeSpan? Duration { get; set; }
        public bool JumpToLive { get; set; }
        public bool LiveDvrRequired { get; set; }
        public string SelectedAudioStreamName { get; set; }
        public string SelectedCaptionStreamName { get; set; }
        public long FileSize { get; set; }
        public double FrameRate { get; set; }
        public double VideoWidth { get; set; }
        public double VideoHeight { get; set; }

        /// <summary>
        /// NaN until known, so the player infers the display aspect from the pixel size.
        /// </summary>
        public double AspectRatioWidth { get; set; }
        public double AspectRatioHeight { get; set; }
        public Stretch VideoStretchMode { get; set; }
        public MarkerResource MarkerResource { get; set; }
        public ObservableCollection<Chapter> Chapters { get; private set; }
        public Advertisement PreRollAdvertisement { get; set; }
        public List<Advertisement> InterstitialAdvertisements { get; set; }

        /// <summary>
        /// The stream played instead of opening MediaSource (a local file the player opened).
        /// </summary>
        public Stream StreamSource { get; set; }

        public bool IsDRM { get; set; }
        public Uri AuthenticationURL { get; set; }
        public string AuthenticationXML { get; set; }
        public bool IsOffline { get; set; }
        public string LocalFilePath { get; set; }
        public string Filename { get; set; }
        public bool IsAvailable { get; set; }
        public string TrackId { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Genre { get; set; }
        public Uri ArtistUrl { get; set; }
        public Uri AlbumUrl { get; set; }
        public Uri AlbumArtUrl { get; set; }
        public Uri DownloadUrl { get; set; }

        /// <summary>
        /// A copy with the same values and its own chapter list.
        /// </summary>
        public PlaylistItem Clone()
        {
            var copy = (PlaylistItem)MemberwiseClone();
            copy.Chapters = new ObservableCollection<Chapter>(Chapters);
            return copy;
        }
    }

    /// <summary>
    /// Why the current playlist item changed (read by the host after PlaylistItemChanged).
    /// </summary>
    public enum PlaylistItemChangeReasonType
    {
        NewTrack,
        Manual,
        Next,
        Previous,
        DoubleClicked
    }

    public class Chapter
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public Uri ThumbSource { get; set; }
        public TimeSpan Begin { get; set; }
    }

    public class MarkerResource
    {
        public string Format { get; set; }
        public Uri Source { get; set; }
    }

    public class Advertisement
    {
        public Uri AdSource { get; set; }
        public DeliveryMethods DeliveryMethod { get; set; }
        public bool PauseTimeline { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan Duration { get; set; }
    }
}
