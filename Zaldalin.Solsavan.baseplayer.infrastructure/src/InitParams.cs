/*
 * String constants that name the XML elements of the player's init-params document, grouped by
 * section into nested classes so readers such as TemplatesManager look elements up by constant
 * rather than by literal. Each nested class holds the element name of its section in Root, where
 * it has one, plus the names of the child elements read inside that section. XML name matching is
 * case-sensitive, so each value must match the document's spelling exactly, letter case included.
 */
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;

namespace Zaldalin.Solsavan.baseplayer.infrastructure
{
    /// <summary>
    /// Holds only constants and nested classes, so it is never instantiated to be useful; callers
    /// reach values as InitParams.Section.Name.
    /// </summary>
    public class InitParams
    {
        #region InitParams Section

        /// <summary>
        /// Element name expected for the document's top-level init-params element.
        /// </summary>
        public const string Root = "InitParams";

        #endregion

        #region Playlist Section

        /// <summary>
        /// Names for the playlist section: Root wraps a list of Item elements, and the remaining
        /// names are the per-item fields.
        /// </summary>
        public class Playlist
        {
            /// <summary>
            /// The capital L here must match the document, because XML element lookups compare
            /// names case-sensitively.
            /// </summary>
            public const string Root = "PlayList";
            /// <summary>
            /// Each playlist entry is an element with this name under the PlayList element.
            /// </summary>
            public const string Item = "Item";
            public const string IsDRM = "IsDRM";
            public const string MediaSource = "MediaSource";
            public const string DeliveryMethod = "DeliveryMethod";
            public const string ThumbSource = "ThumbSource";
            public const string Title = "Title";
            public const string AuthXML = "AuthXML";
            public const string MediaFileSize = "MediaFileSize";
            public const string MediaFrameRate = "MediaFrameRate";
            public const string MediaWidth = "MediaWidth";
            public const string MediaHeight = "MediaHeight";
            public const string MediaStretchMode = "MediaStretchMode";
            public const string MediaLAUrl = "MediaLAUrl";
            public const string JumpToLive = "JumpToLive";
            public const string LiveDvrRequired = "LiveDvrRequired";
            public const string SelectedAudioStreamName = "SelectedAudioStreamName";
            public const string SelectedCaptionStreamName = "SelectedCaptionStreamName";
            public const string AspectRatioWidth = "AspectRatioWidth";
            public const string AspectRatioHeight = "AspectRatioHeight";
        }

        #endregion

        #region Chapters Section

        /// <summary>
        /// Names for chapter markers; Root is the plural container and Item is the name of each
        /// chapter element.
        /// </summary>
        public class Chapter
        {
            public const string Root = "Chapters";
            /// <summary>
            /// Chapter entries are named ChapterItem, not Item, so they are distinct from playlist
            /// items.
            /// </summary>
            public const string Item = "ChapterItem";
            public const string Title = "Title";
            public const string Description = "Description";
            public const string ThumbSource = "ThumbSource";
            public const string Begin = "Begin";
        }

        #endregion

        #region Player Settings

        /// <summary>
        /// Names for global player options; the section element is looked up as a direct child of
        /// the document root by TemplatesManager.
        /// </summary>
        public class PlayerSettings
        {
            /// <summary>
            /// TemplatesManager first checks for this name anywhere in the document, then reads it
            /// only as a direct child of the root element.
            /// </summary>
            public const string Root = "PlayerSettings";
            public const string AutoPlay = "AutoPlay";
            public const string AutoLoad = "AutoLoad";
            public const string StartMuted = "StartMuted";
            public const string IsInstallVisible = "IsInstallVisible";
            public const string LogLevel = "LogLevel";
            public const string LogConsoleVisibility = "LogConsoleVisibility";
            public const string ControlsAutohide = "ControlsAutohide";
            public const string ControlsAutohidePeriod = "ControlsAutohidePeriod";
            public const string ContinuousPlay = "ContinuousPlay";
            /// <summary>
            /// TemplatesManager URL-decodes this element's text before building a Uri from it, so
            /// the value may be stored encoded.
            /// </summary>
            public const string TemplateUrl = "TemplateUrl";
            public const string LAUrl = "LAUrl";
            public const string RetryDuration = "RetryDuration";
            public const string RetryInterval = "RetryInterval";
            public const string RetryChangePlaylistItem = "RetryChangePlaylistItem";
            public const string CheckForUpdates = "CheckForUpdates";
            public const string ListenPredeliveryModule = "ListenPredeliveryModule";
            public const string ReceiverName = "ReceiverName";
            public const string ScriptableName = "ScriptableName";
        }

        #endregion

        #region Authentication Settings

        /// <summary>
        /// Names for the authentication window settings section.
        /// </summary>
        public class AuthenticationSettings
        {
            public const string Root = "AuthenticationSettings";
            public const string AuthenticationURL = "AuthenticationURL";
            public const string Class = "Class";
            public const string StartPage = "StartPage";
            public const string XapLocation = "XapLocation";
            public const string IsSilentAuthEnabled = "IsSilentAuthEnabled";
            public const string IsNonsilentAuthEnabled = "IsNonsilentAuthEnabled";
        }

        #endregion

        #region Marker Resource

        /// <summary>
        /// Names for the element that gives the format and source of a marker resource.
        /// </summary>
        public class MarkerResource
        {
            public const string Root = "MarkerResource";
            public const string Format = "Format";
            public const string Source = "Source";
        }

        #endregion

        #region Advertisements Section

        /// <summary>
        /// Child element names for the pre-roll ad; it has no Root of its own, since its element
        /// name is Advertisments.PreRollAdvertisement.
        /// </summary>
        public class PreRollAdvertisement
        {
            public const string AdSource = "AdSource";
            public const string DeliveryMethod = "DeliveryMethod";
            public const string PauseTimeline = "PauseTimeline";
            public const string Duration = "Duration";
        }

        /// <summary>
        /// Child element names for interstitial ads: each ad is an element named Ad, and StartTime
        /// is the one field pre-roll ads lack.
        /// </summary>
        public class InterstitialAdvertisements
        {
            public const string Item = "Ad";

            public const string AdSource = "AdSource";
            public const string DeliveryMethod = "DeliveryMethod";
            public const string PauseTimeline = "PauseTimeline";
            public const string Duration = "Duration";
            public const string StartTime = "StartTime";
        }

        /// <summary>
        /// Container names for the advertisements section; the spelling of Root must match the
        /// document exactly.
        /// </summary>
        public class Advertisments
        {
            public const string Root = "Advertisments";
            /// <summary>
            /// These two values equal the names of the sibling classes above, which supply the
            /// child names read inside each element.
            /// </summary>
            public const string InterstitialAdvertisements = "InterstitialAdvertisements";
            public const string PreRollAdvertisement = "PreRollAdvertisement";
        }

        #endregion
    }
}
