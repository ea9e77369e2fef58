/*
 * Converts an XML startup-parameter document into three objects for the player: general player
 * settings, authentication settings, and a playlist of media items. Each method reads its own
 * child element of the document root. If the document or that element is missing, the method
 * returns a newly built object with its defaults. The methods share no state and can be called in
 * any order on the same document. Boolean, enum and most TimeSpan values go through TryParse, so
 * bad text becomes that type's default, while URIs, numbers, chapter and ad times are parsed
 * strictly and throw.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Browser;
using System.Xml.Linq;

using Zaldalin.Solsavan.media.LicenseAcquirer;

using Microsoft.SilverlightMediaFramework.Plugins;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;
using Microsoft.SilverlightMediaFramework.Utilities.Extensions;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Microsoft.SilverlightMediaFramework.Utilities;

namespace Zaldalin.Solsavan.media.BasePlayer
{
    /// <summary>
    /// Has no fields, so one instance can parse any number of documents. All three members are
    /// explicit interface implementations, reachable only through an IStartupParamsParser
    /// reference.
    /// </summary>
    public class StartupParamsParser : IStartupParamsParser
    {
        #region IStartupParamsParser Members

        /// <summary>
        /// Reads the PlayerSettings element under the root. Each setting is copied only when its
        /// child element is present, so absent ones keep whatever the PlayerSettings constructor
        /// assigns.
        /// </summary>
        PlayerSettings IStartupParamsParser.ParsePlayerSettingsParams(XDocument XmlParams)
        {
            try
            {
                // Returned unchanged when the document is null or the root has no PlayerSettings
                // child, so in those cases the caller gets a default object rather than null.
                PlayerSettings retval = new PlayerSettings();

                //try to parse params
                if (XmlParams == null) return retval;

                //if there are params
                if (XmlParams.Elements().Elements("PlayerSettings").Count() == 0) return retval;

                // The preceding count guarantees at least one match, so this is not null. Element
                // returns the first match, so a second PlayerSettings element is ignored, and the
                // same first-match rule applies to every child looked up below. LAUrl is
                // URL-decoded and must then form an absolute URI, otherwise the Uri constructor
                // throws.
                XElement ElementPlayerSettings = XmlParams.Root.Element("PlayerSettings");

                //set LA Url
                if (ElementPlayerSettings.Elements("LAUrl").Any())retval.LicenseAcquisitionUrl = new Uri(HttpUtility.UrlDecode(ElementPlayerSettings.Element("LAUrl").Value));

                //Set Receiver Name for Subscript Page
                if (ElementPlayerSettings.Elements("ReceiverName").Any())
                {
                    try
                    {
                        // Empty or whitespace-only text leaves ReceiverName at its default instead
                        // of overwriting it with blanks.
                        if (!string.IsNullOrWhiteSpace(ElementPlayerSettings.Element("ReceiverName").Value))
                        {
                            retval.ReceiverName = ElementPlayerSettings.Element("ReceiverName").Value; 
                        }
                    }
                    catch
                    { 
                        //do nothing
                    }
                }

                //Set Video Controls Hide Period
                if (ElementPlayerSettings.Elements("ControlsAutohidePeriod").Any())
                {
                    // uint.TryParse assigns 0 to period whenever the text is not a non-negative
                    // integer. For example, "abc" or "-3" both give 0, while "10" gives 10.
                    uint period = 5;
                    uint.TryParse(ElementPlayerSettings.Element("ControlsAutohidePeriod").Value, out period);
                    // A zero result is raised to 1, so the stored period is never below 1. For
                    // example, "0" and "abc" both end up as 1.
                    if (period == 0) period = 1;
                    retval.ControlsAutohidePeriod = period;
                }

                //Autoplay
                if (ElementPlayerSettings.Elements("AutoPlay").Any())
                {
                    // bool.TryParse accepts "true" or "false" in any case with surrounding
                    // whitespace, and sets the out value to false on any other text. So "yes" or
                    // "1" turns AutoPlay off, and the same holds for every boolean setting below.
                    bool autoPlay = true;
                    bool.TryParse(ElementPlayerSettings.Element("AutoPlay").Value, out autoPlay);
                    retval.AutoPlay = autoPlay; 
                }

                //AutoLoad
                if (ElementPlayerSettings.Elements("AutoLoad").Any())
                {
                    bool autoLoad = true;
                    bool.TryParse(ElementPlayerSettings.Element("AutoLoad").Value, out autoLoad);
                    retval.AutoLoad = autoLoad;
                }

                //StartMuted
                if (ElementPlayerSettings.Elements("StartMuted").Any())
                {
                    // A missing StartMuted element keeps the constructor's value, while a present
                    // but unparsable one stores false.
                    bool startMuted = false;
                    bool.TryParse(ElementPlayerSettings.Element("StartMuted").Value, out startMuted);
                    retval.StartMuted = startMuted;
                }

                //IsInstallVisible
                if (ElementPlayerSettings.Elements("IsInstallVisible").Any())
                {
                    bool isInstallVisible = true;
                    bool.TryParse(ElementPlayerSettings.Element("IsInstallVisible").Value, out isInstallVisible);
                    retval.IsInstallElementVisible = isInstallVisible;
                }

                //ListenPredeliveryModule
                if (ElementPlayerSettings.Elements("ListenPredeliveryModule").Any())
                {
                    bool listenPredeliveryModule = false;
                    bool.TryParse(ElementPlayerSettings.Element("ListenPredeliveryModule").Value, out listenPredeliveryModule);
                    retval.ListenPredeliveryModule = listenPredeliveryModule; 
                }

                //LogConsoleVisibility
                if (ElementPlayerSettings.Elements("LogConsoleVisibility").Any())
                {
                    bool logConsoleVisibility = false;
                    bool.TryParse(ElementPlayerSettings.Element("LogConsoleVisibility").Value, out logConsoleVisibility);
                    retval.LogConsoleVisibility = logConsoleVisibility;
                }

                //LogLevel
                if (ElementPlayerSettings.Elements("LogLevel").Any())
                {
                    // Enum.TryParse ignores case here, so "info" and "INFO" match alike. It also
                    // accepts numeric text, and on no match it sets logLevel to the enum's zero
                    // value.
                    LogLevel logLevel = LogLevel.Debug;
                    Enum.TryParse<LogLevel>(ElementPlayerSettings.Element("LogLevel").Value, true, out logLevel);
                    retval.LogLevel = logLevel;
                }

                //ControlsAutohide
                if (ElementPlayerSettings.Elements("ControlsAutohide").Any())
                {
                    // Like the other flags, unparsable text stores false here.
                    bool controlsAutohide = false;
                    bool.TryParse(ElementPlayerSettings.Element("ControlsAutohide").Value, out controlsAutohide);
                    retval.ControlsAutohide = controlsAutohide;
                }

                //CheckForUpdates
                if (ElementPlayerSettings.Elements("CheckForUpdates").Any())
                {
                    bool checkForUpdates = true;
                    bool.TryParse(ElementPlayerSettings.Element("CheckForUpdates").Value, out checkForUpdates);
                    retval.CheckForUpdates = checkForUpdates;
                }

                //ContinuousPlay
                if (ElementPlayerSettings.Elements("ContinuousPlay").Any())
                {
                    bool continuousPlay = false;
                    bool.TryParse(ElementPlayerSettings.Element("ContinuousPlay").Value, out continuousPlay);
                    retval.ContinuousPlay = continuousPlay;
                }

                //RetryChangePlaylistItem
                if (ElementPlayerSettings.Elements("RetryChangePlaylistItem").Any())
                {
                    bool RetryChangePlaylistItem = false;
                    bool.TryParse(ElementPlayerSettings.Element("RetryChangePlaylistItem").Value, out RetryChangePlaylistItem);
                    retval.RetryChangePlaylistItem = RetryChangePlaylistItem;
                }

                //RetryInterval
                if (ElementPlayerSettings.Elements("RetryInterval").Any())
                {
                    // TimeSpan.TryParse reads forms such as "00:00:05" (five seconds) or
                    // "1.02:00:00" (one day two hours). A bare "5" means five days, and text that
                    // fails gives TimeSpan.Zero.
                    TimeSpan RetryInterval = new TimeSpan();
                    TimeSpan.TryParse(ElementPlayerSettings.Element("RetryInterval").Value, out RetryInterval);
                    retval.RetryInterval = RetryInterval;
                }

                //RetryDuration
                if (ElementPlayerSettings.Elements("RetryDuration").Any())
                {
                    // Same parsing rules as RetryInterval. The two values are stored
                    // independently, with no check that one relates to the other.
                    TimeSpan RetryDuration = new TimeSpan();
                    TimeSpan.TryParse(ElementPlayerSettings.Element("RetryDuration").Value, out RetryDuration);
                    retval.RetryDuration = RetryDuration;
                }

                //Scriptable Interface Name
                if (ElementPlayerSettings.Elements("ScriptableName").Any()) retval.ScriptableName = ElementPlayerSettings.Element("ScriptableName").Value;

                return retval;
            }
            catch
            {
                // Rethrows with the original stack trace. Any parse exception reaches the caller,
                // and no partially filled settings are returned.
                throw;
            }
        }

        /// <summary>
        /// Reads the AuthenticationSettings element under the root, falling back to a default
        /// object on a null document or a missing element, as the player settings do.
        /// </summary>
        AuthenticationSettings IStartupParamsParser.ParseAuthenticationSettingsParams(XDocument XmlParams)
        {
            try
            {
                AuthenticationSettings settings = new AuthenticationSettings();

                //try to parse params
                if (XmlParams == null) return settings;

                //if there are params
                if (XmlParams.Elements().Elements("AuthenticationSettings").Count() == 0) return settings;

                // The preceding count guarantees a match here. Only the first
                // AuthenticationSettings element is read.
                XElement ElementAuthenticationSettings = XmlParams.Root.Element("AuthenticationSettings");

                // AuthenticationURL is URL-decoded and then must be an absolute URI. Text such as
                // "auth.xap" has no scheme and makes the Uri constructor throw, ending the whole
                // call.
                if (ElementAuthenticationSettings.Elements("AuthenticationURL").Any()) settings.Url = new Uri(HttpUtility.UrlDecode(ElementAuthenticationSettings.Element("AuthenticationURL").Value));

                // Class and StartPage are copied as raw text with no URL decoding, unlike the two
                // URI values.
                if (ElementAuthenticationSettings.Elements("Class").Any()) settings.Class = ElementAuthenticationSettings.Element("Class").Value;

                if (ElementAuthenticationSettings.Elements("StartPage").Any()) settings.StartPage = ElementAuthenticationSettings.Element("StartPage").Value;

                // XapLocation follows the same decode-then-absolute-URI rule as AuthenticationURL.
                if (ElementAuthenticationSettings.Elements("XapLocation").Any()) settings.XapLocation = new Uri(HttpUtility.UrlDecode(ElementAuthenticationSettings.Element("XapLocation").Value));

                if (ElementAuthenticationSettings.Elements("IsSilentAuthEnabled").Any())
                {
                    // Unparsable text such as "1" stores false and so disables silent
                    // authentication.
                    bool isSilentAuthEnabled = true;
                    bool.TryParse(ElementAuthenticationSettings.Element("IsSilentAuthEnabled").Value, out isSilentAuthEnabled);
                    settings.IsSilentAuthEnabled = isSilentAuthEnabled;
                }

                if (ElementAuthenticationSettings.Elements("IsNonsilentAuthEnabled").Any())
                {
                    // Unparsable text stores false here as well.
                    bool isNonsilentAuthEnabled = false;
                    bool.TryParse(ElementAuthenticationSettings.Element("IsNonsilentAuthEnabled").Value, out isNonsilentAuthEnabled);
                    settings.IsNonsilentAuthEnabled = isNonsilentAuthEnabled;
                }

                return settings;
            }
            catch
            {
                // Rethrows unchanged, so a malformed URI leaves the method without returning
                // settings.
                throw;
            }
        }

        /// <summary>
        /// Builds one PlaylistItem per direct Item child of the PlayList element, in document
        /// order. A null document or a missing PlayList gives an empty collection rather than an
        /// error.
        /// </summary>
        ObservableCollection<PlaylistItem> IStartupParamsParser.ParsePlayListParams(XDocument XmlParams)
        {
            try
            {
                ObservableCollection<PlaylistItem> retval = new ObservableCollection<PlaylistItem>();

                //try to parse params
                if (XmlParams == null) return retval;

                //if there are params
                if (XmlParams.Elements().Elements("PlayList").Count() == 0) return retval;

                // The check below counts Item elements at any depth under PlayList and throws when
                // there are none, while the loop takes only direct Item children. A present but
                // empty PlayList is an error, whereas a missing one is not.
                XElement ElementPlayList = XmlParams.Root.Element("PlayList");

                //check if there is any element
                if (ElementPlayList.Descendants("Item").Count() == 0) throw new Exception("Playlist does not contain items.");

                // A deferred query over direct children, enumerated once by the foreach below.
                IEnumerable<XElement> ElementPlayListItemsEnumerable = (from item in ElementPlayList.Elements("Item") select item);

                foreach (XElement ElementItem in ElementPlayListItemsEnumerable)
                {
                    // Each item starts from PlaylistItem's defaults, and only elements present in
                    // its XML override them.
                    PlaylistItem playlistItem = new PlaylistItem();

                    //MediaLAUrl
                    if (ElementItem.Elements("MediaLAUrl").Any())playlistItem.AuthenticationURL = new Uri(HttpUtility.UrlDecode(ElementItem.Element("MediaLAUrl").Value));

                    // MediaLAUrl, MediaSource and ThumbSource are URL-decoded before building
                    // absolute URIs, so percent-encoded addresses are accepted. A relative or
                    // malformed value throws and aborts the whole playlist.
                    if (ElementItem.Elements("MediaSource").Any())playlistItem.MediaSource = new Uri(HttpUtility.UrlDecode(ElementItem.Element("MediaSource").Value));

                    if (ElementItem.Elements("DeliveryMethod").Any())
                    {
                        // Matched ignoring case, so "smoothstreaming" and "SmoothStreaming" are
                        // the same. Unknown text sets the enum's zero value.
                        DeliveryMethods deliveryMethods = DeliveryMethods.ProgressiveDownload;
                        Enum.TryParse<DeliveryMethods>(ElementItem.Element("DeliveryMethod").Value, true, out deliveryMethods);
                        playlistItem.DeliveryMethod = deliveryMethods; 
                    }

                    if (ElementItem.Elements("IsDRM").Any())
                    {
                        bool isDRM = false;
                        bool.TryParse(ElementItem.Element("IsDRM").Value, out isDRM);
                        playlistItem.IsDRM = isDRM;
                    }

                    if (ElementItem.Elements("JumpToLive").Any())
                    {
                        // JumpToLive and LiveDvrRequired become false on unparsable text, because
                        // TryParse assigns false on failure.
                        bool jumpToLive = true;
                        bool.TryParse(ElementItem.Element("JumpToLive").Value, out jumpToLive);
                        playlistItem.JumpToLive = jumpToLive;
                    }

                    if (ElementItem.Elements("LiveDvrRequired").Any())
                    {
                        bool liveDvrRequired = true;
                        bool.TryParse(ElementItem.Element("LiveDvrRequired").Value, out liveDvrRequired);
                        playlistItem.LiveDvrRequired = liveDvrRequired;
                    }

                    if (ElementItem.Elements("ThumbSource").Any()) playlistItem.ThumbSource = new Uri(HttpUtility.UrlDecode(ElementItem.Element("ThumbSource").Value));

                    //Audio
                    if (ElementItem.Elements("SelectedAudioStreamName").Any()) playlistItem.SelectedAudioStreamName = ElementItem.Element("SelectedAudioStreamName").Value; 

                    //Caption
                    if (ElementItem.Elements("SelectedCaptionStreamName").Any()) playlistItem.SelectedCaptionStreamName = ElementItem.Element("SelectedCaptionStreamName").Value; 

                     //Title
                    if (ElementItem.Elements("Title").Any()) playlistItem.Title = HttpUtility.UrlDecode(ElementItem.Element("Title").Value);

                     //AuthXML
                    if (ElementItem.Elements("AuthXML").Any()) playlistItem.AuthenticationXML = ElementItem.Element("AuthXML").Value;

                    // The stream names and AuthXML above are copied verbatim, while Title is
                    // URL-decoded. Convert.ToInt64 throws FormatException on non-integer text such
                    // as "12.5" and OverflowException beyond the Int64 range.
                    if (ElementItem.Elements("MediaFileSize").Any())playlistItem.FileSize = Convert.ToInt64(ElementItem.Element("MediaFileSize").Value);

                    if (ElementItem.Elements("MediaFrameRate").Any())playlistItem.FrameRate = Convert.ToDouble(ElementItem.Element("MediaFrameRate").Value);

                    if (ElementItem.Elements("MediaWidth").Any())playlistItem.VideoWidth = Convert.ToDouble(ElementItem.Element("MediaWidth").Value);

                    if (ElementItem.Elements("MediaHeight").Any())playlistItem.VideoHeight = Convert.ToDouble(ElementItem.Element("MediaHeight").Value);

                    //AspectRatioWidth
                    if (ElementItem.Elements("AspectRatioWidth").Any())playlistItem.AspectRatioWidth = Double.Parse(ElementItem.Element("AspectRatioWidth").Value, System.Globalization.CultureInfo.InvariantCulture);

                    //AspectRatioHeight
                    if (ElementItem.Elements("AspectRatioHeight").Any())playlistItem.AspectRatioHeight = Double.Parse(ElementItem.Element("AspectRatioHeight").Value, System.Globalization.CultureInfo.InvariantCulture);

                    if (ElementItem.Elements("MediaStretchMode").Any())
                    {
                        // Matched ignoring case, so "uniform" gives Uniform. Unknown text yields
                        // Stretch.None, the enum's zero value.
                        System.Windows.Media.Stretch stretch = System.Windows.Media.Stretch.None;
                        Enum.TryParse<System.Windows.Media.Stretch>(ElementItem.Element("MediaStretchMode").Value, true, out stretch);
                        playlistItem.VideoStretchMode = stretch; 
                    }

                    if (ElementItem.Elements("MarkerResource").Any())
                    {
                        // A MarkerResource is attached whenever the element exists, even when it
                        // has neither Format nor Source. Its Source follows the same
                        // decode-then-absolute-URI rule.
                        MarkerResource resource = new MarkerResource();
                        XElement ElementMarkerResource = ElementItem.Element("MarkerResource");
                        if (ElementMarkerResource.Elements("Format").Any()) resource.Format = ElementMarkerResource.Element("Format").Value;
                        if (ElementMarkerResource.Elements("Source").Any()) resource.Source = new Uri(HttpUtility.UrlDecode(ElementMarkerResource.Element("Source").Value));
                        playlistItem.MarkerResource = resource;
                    }

                    if (ElementItem.Elements("Chapters").Any())
                    {
                        // A Chapters element without ChapterItem children adds nothing. Each
                        // ChapterItem becomes one Chapter appended in document order, with Title
                        // and Description URL-decoded.
                        if (ElementItem.Element("Chapters").Elements("ChapterItem").Any())
                        {
                            foreach (XElement ElementChapter in ElementItem.Element("Chapters").Elements("ChapterItem"))
                            {
                                Chapter chapter = new Chapter();
                                if (ElementChapter.Elements("Title").Any()) chapter.Title = HttpUtility.UrlDecode(ElementChapter.Element("Title").Value);
                                if (ElementChapter.Elements("Description").Any()) chapter.Description = HttpUtility.UrlDecode(ElementChapter.Element("Description").Value);
                                if (ElementChapter.Elements("ThumbSource").Any()) chapter.ThumbSource = new Uri(HttpUtility.UrlDecode(ElementChapter.Element("ThumbSource").Value));

                                if (ElementChapter.Elements("Begin").Any())
                                {
                                    // TimeSpan.Parse throws on malformed text. "1:30" means one
                                    // hour thirty minutes, not ninety seconds.
                                    chapter.Begin = TimeSpan.Parse(ElementChapter.Element("Begin").Value);
                                }

                                playlistItem.Chapters.Add(chapter);
                            }
                        }
                    }

                    if (ElementItem.Elements("Advertisments").Any())
                    {
                        XElement ElementAdvertisments = ElementItem.Element("Advertisments");
                        // Both stay null unless their elements appear, so the item's ad properties
                        // change only for the ad kinds present in the XML.
                        Advertisement preRoll = null;
                        List<Advertisement> interstitials = null;

                        if (ElementAdvertisments.Elements("PreRollAdvertisement").Any())
                        {
                            preRoll = new Advertisement();

                            // Only the first PreRollAdvertisement is read. Its Duration uses
                            // strict TimeSpan.Parse, so bad text throws.
                            XElement ElementPreRollAdvertisement = ElementAdvertisments.Element("PreRollAdvertisement");

                            //AdSource
                            if (ElementPreRollAdvertisement.Elements("AdSource").Any()) preRoll.AdSource = new Uri(HttpUtility.UrlDecode(ElementPreRollAdvertisement.Element("AdSource").Value));

                            //DeliveryMethod
                            if (ElementPreRollAdvertisement.Elements("DeliveryMethod").Any())
                            {
                                DeliveryMethods deliveryMethods = DeliveryMethods.ProgressiveDownload;
                                Enum.TryParse<DeliveryMethods>(ElementPreRollAdvertisement.Element("DeliveryMethod").Value, true, out deliveryMethods);
                                preRoll.DeliveryMethod = deliveryMethods; 
                            }

                            //PauseTimeline
                            if (ElementPreRollAdvertisement.Elements("PauseTimeline").Any())
                            {
                                // Unparsable PauseTimeline text stores false.
                                bool pauseTimeline = true;
                                bool.TryParse(ElementPreRollAdvertisement.Element("PauseTimeline").Value, out pauseTimeline);
                                preRoll.PauseTimeline = pauseTimeline;
                            }

                            //Duration
                            if (ElementPreRollAdvertisement.Elements("Duration").Any())
                                preRoll.Duration = TimeSpan.Parse(ElementPreRollAdvertisement.Element("Duration").Value);

                        }

                        if (ElementAdvertisments.Elements("InterstitialAdvertisements").Any())
                        {
                            // The list is created as soon as InterstitialAdvertisements exists, so
                            // a container without Ad children still gives the item an empty list.
                            interstitials = new List<Advertisement>();

                            XElement ElementInterstitialAdvertisements = ElementAdvertisments.Element("InterstitialAdvertisements");

                            if (ElementInterstitialAdvertisements.Elements("Ad").Any())
                            {
                                foreach (XElement ElementAd in ElementInterstitialAdvertisements.Elements("Ad"))
                                {
                                    // Each Ad is parsed with the same rules as the pre-roll, plus
                                    // a StartTime.
                                    Advertisement ad = new Advertisement();

                                    //AdSource
                                    if (ElementAd.Elements("AdSource").Any()) ad.AdSource = new Uri(HttpUtility.UrlDecode(ElementAd.Element("AdSource").Value));

                                    //DeliveryMethod
                                    if (ElementAd.Elements("DeliveryMethod").Any())
                                    {
                                        DeliveryMethods deliveryMethods = DeliveryMethods.ProgressiveDownload;
                                        Enum.TryParse<DeliveryMethods>(ElementAd.Element("DeliveryMethod").Value, true, out deliveryMethods);
                                        ad.DeliveryMethod = deliveryMethods;
                                    }

                                    //PauseTimeline
                                    if (ElementAd.Elements("PauseTimeline").Any())
                                    {
                                        bool pauseTimeline = true;
                                        bool.TryParse(ElementAd.Element("PauseTimeline").Value, out pauseTimeline);
                                        ad.PauseTimeline = pauseTimeline;
                                    }

                                    //StartTime
                                    if (ElementAd.Elements("StartTime").Any())
                                        ad.StartTime = TimeSpan.Parse(ElementAd.Element("StartTime").Value);

                                    //Duration
                                    if (ElementAd.Elements("Duration").Any())
                                        ad.Duration = TimeSpan.Parse(ElementAd.Element("Duration").Value);

                                    // Ads keep document order. StartTime and Duration use strict
                                    // TimeSpan.Parse, so text like "abc" throws before the ad is
                                    // added.
                                    interstitials.Add(ad);
                                }
                            }
                        }

                        // Assigned only after every ad in this item parsed, so no half-built ad
                        // data reaches the item. A parse error still aborts the whole call.
                        if(preRoll != null) playlistItem.PreRollAdvertisement = preRoll;
                        if (interstitials != null) playlistItem.InterstitialAdvertisements = interstitials;
                    }

                    // Added only once all fields of the item have parsed.
                    retval.Add(playlistItem);
                }
                return retval;
            }
            catch
            {
                // Rethrows unchanged, so one bad item discards the entire playlist rather than
                // returning the items parsed so far.
                throw;
            }
        }
        #endregion
    }
}
