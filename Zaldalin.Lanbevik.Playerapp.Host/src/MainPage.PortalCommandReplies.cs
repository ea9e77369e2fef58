/*
 * Reacts to completion events from the command parsing service and the request service of the
 * player page, and turns their results into page state. A radio command becomes a radio visit and
 * an HTTP get. The reply returns through _requestsService_GetResponseCompleted, which either
 * parses radio artist XML into a RadioArtist, shows it and saves the visit, or passes featured
 * radios on, or advances the command queue. Visited links and site map data are kept in fields and
 * in XML files under InitializationParameters.MLRootFolderPath, then bound to list controls that
 * the back and forward handlers step through by index. Ad refresh, sign-in and profile clicks are
 * handled here too.
 */
namespace Zaldalin.Lanbevik.Playerapp.Host
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Resources;
    using System.Xml.Linq;
    using Zaldalin.Solsavan.AdvertisementRegion;
    using Zaldalin.Solsavan.Baseplayer.Host;
    using Zaldalin.Solsavan.CustomTreeView;
    using Zaldalin.Solsavan.Logger;
    using Zaldalin.Solsavan.Resource.LanguageResources;
    using Zaldalin.Lanbevik.Playerapp.Infrastructure.Extensions;
    using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
    using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
    using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
    using Microsoft.SilverlightMediaFramework.Core;
    using System.Windows.Data;
using System.Reflection;

    /// <summary>
    /// The MainPage class.
    /// </summary>
    public partial class MainPage : UserControl, ILogReporter
    {
        /// <summary>
        /// Handles the ParseRadioCommandCompleted event of the _cmdParsingService control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments.ParseRadioCommandCompletedEventArgs"/> instance containing the event data.</param>
        private void _cmdParsingService_ParseRadioCommandCompleted(object sender, Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments.ParseRadioCommandCompletedEventArgs e)
        {
            // Data is read as radio type at index 0 and track id at index 1. Null or empty data
            // starts no request and leaves every field unchanged.
            if (e.Data != null && e.Data.Count > 0)
            {
                try
                {
                    var strRadioType = e.Data[0].ToString();
                    var strTrackId = e.Data[1].ToString();
                    // The track id is appended as is to the query. The same string becomes both
                    // the request address and the Url stored on the visited entry, so the reply's
                    // e.Address matches it.
                    string strURL = "http://portal.example/albumDetail.do?action=getRadioForTrack&trackId=" + strTrackId;
                    var objRadioVisited = new RadioVisited { Title = strRadioType, Url = strURL, ImageUrl = string.Empty };
                    // RadioRequested receives the entry before the fetch starts, with an empty
                    // image URL, because the artist picture is only known once the reply has been
                    // parsed.
                    RadioRequested(objRadioVisited);
                    // The loading grid shown here is hidden again by the reply handler, except in
                    // its radio and featured branches on the authenticated path.
                    _radioLoading = true;
                    LoadingCenterGrid(true);
                    // The reply does not come back from this call. It arrives in
                    // _requestsService_GetResponseCompleted, which dispatches on the response text
                    // and on e.Address.
                    _requestsService.Get(strURL, string.Empty);
                }
                catch (Exception generalException)
                {
                    // Any exception in the block, including a Data list with a single entry
                    // failing at index 1, is only logged and not rethrown.
                    DoLog(new LogInfo(generalException.ToString(), "FlagErrorOnParseRadioCommandCompleted", LogInfo.LogType.LOG_ERROR, string.Empty));
                }
            }
        }

        /// <summary>
        /// Handles the ParsePlayerSearchCommandCompleted event of the _cmdParsingService control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void _cmdParsingService_ParsePlayerSearchCommandCompleted(object sender, EventArgs e)
        {
            // This command carries no data and runs the same path as a click on the search home
            // button.
            SearchHomeClick();
        }

        /// <summary>
        /// Handles the GetResponseCompleted event of the _requestsService control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments.PostGetRequestCompletedEventArgs"/> instance containing the event data.</param>
        private void _requestsService_GetResponseCompleted(object sender, PostGetRequestCompletedEventArgs e)
        {
            // A null event or a null response goes to the else branch at the end, which still
            // removes the queue head and hides the loading grid.
            if (e != null && e.Response != null)
            {
                try
                {
                    // Replies are told apart by content first. Any body containing the text
                    // RadioArtist is treated as radio artist XML whatever address it came from,
                    // and only otherwise is the address compared with the featured radios request.
                    if (e.Response.ToString().Contains("RadioArtist"))
                    {
                        // When not signed in, the radio reply is dropped. The login message is
                        // shown, the radio tree icons are reset and the whole pending queue is
                        // cleared rather than advanced, so no queued command runs after this.
                        if (!_isAuthenticated)
                        {
                            LoadingCenterGrid(false);
                            ShowError(ApplicationStrings.LoginMessageText, false);
                            if (_radioTreeItem.Items != null && _radioTreeItem.Items.Count > 0)
                            {
                                // Only bookmark children and radio item nodes get their normal
                                // icon templates back. Other node types keep their current icon.
                                foreach (TreeItem item in _radioTreeItem.Items)
                                {
                                    TreeItem objTreeItem = item;
                                    if (objTreeItem.NodeType == TreeItem.Type.RadioBookmarkChild)
                                        objTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioBookmarkIcon"];
                                    else if (objTreeItem.NodeType == TreeItem.Type.RadioItemNode)
                                        objTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioIconNormal"];
                                }
                            }
                            _cmdParsingService.CommandParsingQueue.Clear();
                            return;
                        }
                        // The artist is built piece by piece, each piece in its own try. A missing
                        // or malformed element leaves only that property unset and logs it, and
                        // the rest still gets filled and shown.
                        var objRadioArtist = new RadioArtist();
                        XDocument doc = XDocument.Parse(e.Response.ToString());
                        DoLog(new LogInfo("Radio XML reciveded", doc.ToString(), LogInfo.LogType.LOG_INFO));
                        try
                        {
                            var objSuggestedRadios = new ObservableCollection<RadioVisited>();
                            // When a lookup here or below finds nothing, FirstOrDefault gives null
                            // and reading Value throws. That exception is caught by the
                            // surrounding catch and logged as a missing element.
                            var collection = doc.TryGetElements("SuggestedArtist").ToList();
                            if (collection != null && collection.Count > 0)
                            {
                                foreach (var item in collection)
                                {
                                    // Each SuggestedArtist element is parsed again as its own
                                    // document, so ArtistName and ArtistId are looked up inside
                                    // that element alone and not in the whole reply.
                                    XDocument suggestedRadiosDoc = XDocument.Parse(item.ToString());
                                    string strSuggestedRadioName = suggestedRadiosDoc.TryGetElements("ArtistName").FirstOrDefault().Value.ToString();
                                    string strSuggestedRadioID = suggestedRadiosDoc.TryGetElements("ArtistId").FirstOrDefault().Value.ToString();
                                    // Suggested radios use artistId and artistName query
                                    // parameters instead of trackId. For example, id 42 with name
                                    // Abc gives an address ending in artistId=42&artistName=Abc.
                                    objSuggestedRadios.Add(new RadioVisited(strSuggestedRadioName, "http://portal.example/albumDetail.do?action=getRadioForTrack&artistId=" + strSuggestedRadioID + "&artistName=" + strSuggestedRadioName, string.Empty));
                                }
                            }
                            // A failure on any single suggestion skips this assignment for all of
                            // them, so SuggestedArtists keeps whatever RadioArtist starts with.
                            // FillRadioArtistInfo binds an empty list if that value is null.
                            objRadioArtist.SuggestedArtists = objSuggestedRadios;
                        }
                        catch (Exception)
                        {
                            DoLog(new LogInfo("Radio XML reciveded", "Suggested Radios Missing in XML", LogInfo.LogType.LOG_INFO));
                        }

                        #region Setting the radio properties
                        try
                        {
                            // _radioArtistName is a field shared with the visited-radio entry
                            // below and with FillRadioArtistInfo. If ArtistName is missing, this
                            // line throws before assigning, so the field still holds the previous
                            // radio's name when the visit is saved.
                            _radioArtistName = doc.TryGetElements("ArtistName").FirstOrDefault().Value.ToString();
                            #region decode Base64 encoded string
                            try
                            {
                                // The name may arrive as Base64 of UTF-8 bytes. Text that is not
                                // valid Base64 makes FromBase64String throw, and the raw text is
                                // then kept as the name.
                                byte[] s = Convert.FromBase64String(_radioArtistName);
                                _radioArtistName = Encoding.UTF8.GetString(s, 0, s.Length);
                            }
                            catch (Exception base64Exception)
                            {
                                DoLog(new LogInfo("Radio XML reciveded", "Artist Name is not encoded", LogInfo.LogType.LOG_INFO));
                            }
                            #endregion
                            DoLog(new LogInfo(_radioArtistName, "Received Radio Artist Name", LogInfo.LogType.LOG_INFO));
                            objRadioArtist.ArtistName = _radioArtistName;
                            // The id is parsed with the invariant culture as a 64-bit number.
                            // Non-numeric text throws FormatException into the catch below,
                            // leaving ArtistId unset even though ArtistName is already filled.
                            long intArtistID = Convert.ToInt64((doc.TryGetElements("ArtistId").FirstOrDefault().Value.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);

                            objRadioArtist.ArtistId = intArtistID;
                        }
                        catch (Exception generalException)
                        {
                            DoLog(new LogInfo("Radio XML reciveded", "Artist Name Missing in XML", LogInfo.LogType.LOG_INFO));
                            DoLog(new LogInfo(generalException, "FlagErrorOnGetResponseCompleted", LogInfo.LogType.LOG_ERROR, "Error while getting Artist name"));
                        }
                        // Declared outside the try so the visited-radio entry below can use it. It
                        // stays empty when ArtistImageURL is missing.
                        string strArtistImageURL = string.Empty;
                        try
                        {
                            strArtistImageURL = doc.TryGetElements("ArtistImageURL").FirstOrDefault().Value;
                            objRadioArtist.ArtistImageURL = strArtistImageURL;
                        }
                        catch (Exception generalException)
                        {
                            DoLog(new LogInfo("Radio XML reciveded", "Artist Image Missing in XML", LogInfo.LogType.LOG_INFO));
                            DoLog(new LogInfo(generalException, "FlagErrorOnGetResponseCompleted", LogInfo.LogType.LOG_ERROR, "Error while binding Artist image"));
                        }

                        // Only a reply that carries its request address is recorded. The visit is
                        // written to RadiosVisited.xml, the whole file is read back, and that one
                        // collection is bound to both visited-radio controls.
                        if (!string.IsNullOrEmpty(e.Address))
                        {
                            var objRadioVisited = new RadioVisited { Title = _radioArtistName, Url = e.Address, ImageUrl = strArtistImageURL };
                            _linkVisitedService.WriteRadioVisited(System.IO.Path.Combine(InitializationParameters.MLRootFolderPath, "RadiosVisited.xml"), objRadioVisited);

                            var objSavedVisited = new ObservableCollection<RadioVisited>();
                            // The empty collection created on the previous line is replaced by the
                            // service's result, so only the reread file contents are shown.
                            objSavedVisited = _linkVisitedService.GetAllRadiosVisited(System.IO.Path.Combine(InitializationParameters.MLRootFolderPath, "RadiosVisited.xml"));
                            ctrlRadioVisited.LinkItemsSource = objSavedVisited;
                            ctrlRadioRecentlyVisitedImageListBox.LinkItemsSource = objSavedVisited;
                            if (objSavedVisited.Count > 0)
                            {
                                // After every write, the first entry of the reread list becomes
                                // the selected link.
                                ctrlRadioVisited.SelectedLink = objSavedVisited.FirstOrDefault();
                            }
                        }

                        try
                        {
                            // Biography and biography URL share one try. When the biography is
                            // present but the URL is missing, the second lookup throws and neither
                            // property is set.
                            string strArtistBiography = doc.TryGetElements("ArtistBiography").FirstOrDefault().Value.ToString();
                            string strArtistBiographyURL = doc.TryGetElements("ArtistBiographyURL").FirstOrDefault().Value.ToString();
                            objRadioArtist.ArtistBiography = strArtistBiography;
                            objRadioArtist.ArtistBiographyURL = strArtistBiographyURL;
                        }
                        catch (Exception generalException)
                        {
                            DoLog(new LogInfo("Radio XML reciveded", "Artist BioGraphy Missing in XML", LogInfo.LogType.LOG_INFO));
                            DoLog(new LogInfo(generalException, "FlagErrorOnGetResponseCompleted", LogInfo.LogType.LOG_ERROR, "Error while binding Artist BioGraphy"));
                        }

                        // The artist is displayed even when only some properties were filled.
                        FillRadioArtistInfo(objRadioArtist);

                        // _radioArtists keeps one entry per ArtistId. An existing entry with the
                        // same id is removed and the new one appended, so asking again for an
                        // artist moves it to the end. Artists whose id failed to parse share
                        // whatever id RadioArtist starts with, so they replace one another.
                        if (_radioArtists.Where(li => li.ArtistId == objRadioArtist.ArtistId).Any())
                        {
                            _radioArtists.Remove(_radioArtists.Where((li => li.ArtistId == objRadioArtist.ArtistId)).FirstOrDefault());
                        }
                        _radioArtists.Add(objRadioArtist);
                        // The radio branch neither removes the queue head nor hides the loading
                        // grid. Only the unauthenticated case, the final else branch and the catch
                        // do either.
                        _cmdParsingService.ParseRadioAllItemsCommand(e.Response.ToString());
                        #endregion
                    }
                    //to fetch Get Featured RadioServices
                    else if (!string.IsNullOrEmpty(e.Address) && e.Address == "http://portal.musicservice.example/albumDetail.do?ver=" + "VS.2013.08.07.002" + "&" + "action=getFeaturedRadiosRequested&" + "NoOfFeaturedRadiosRequested=" + 21.ToString(CultureInfo.InvariantCulture))
                    {
                        // Reached only when e.Address equals the featured radios request string
                        // exactly, with the count 21 written in the invariant culture. A failure
                        // in GetFeaturedRadios is logged, and this branch also leaves the queue
                        // and the loading grid as they are.
                        try
                        {
                            GetFeaturedRadios(e.Response.ToString());
                        }
                        catch (Exception generalException)
                        {
                            DoLog(new LogInfo(generalException, "Error in GetFeaturedRadios", LogInfo.LogType.LOG_ERROR, "Error in requestsService_GetResponseCompleted"));
                        }
                    }
                    else
                    {
                        // Any other reply ends loading. When signed in, the queue head at index 0
                        // is removed and the next command processed, so each such reply consumes
                        // one queued command.
                        LoadingCenterGrid(false);
                        // Same login handling as the radio branch, except that the grid is already
                        // hidden here and the queue is cleared before the icons are reset.
                        if (!_isAuthenticated)
                        {
                            ShowError(ApplicationStrings.LoginMessageText, false);
                            _cmdParsingService.CommandParsingQueue.Clear();
                            if (_radioTreeItem.Items != null && _radioTreeItem.Items.Count > 0)
                            {
                                foreach (TreeItem item in _radioTreeItem.Items)
                                {
                                    TreeItem objTreeItem = item;
                                    if (objTreeItem.NodeType == TreeItem.Type.RadioBookmarkChild)
                                        objTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioBookmarkIcon"];
                                    else if (objTreeItem.NodeType == TreeItem.Type.RadioItemNode)
                                        objTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioIconNormal"];
                                }
                            }

                            return;
                        }
                        _cmdParsingService.RemoveFromCommandParsingQueue(0);
                        _cmdParsingService.ProcessCommandParsingQueue();
                    }
                }
                catch (Exception generalException)
                {
                    // On an exception in any branch, the queue head is removed and processing
                    // continues, so a bad reply does not hold up later commands. The raw response
                    // is logged with the error.
                    _cmdParsingService.RemoveFromCommandParsingQueue(0);
                    _cmdParsingService.ProcessCommandParsingQueue();
                    LoadingCenterGrid(false);
                    DoLog(new LogInfo("Radio Request response", "_requestsService_GetResponseCompleted", LogInfo.LogType.LOG_INFO, e.Response.ToString()));
                    DoLog(new LogInfo(generalException, "FlagErrorOnGetResponseCompleted", LogInfo.LogType.LOG_ERROR, "Error in requestsService_GetResponseCompleted"));
                }
            }
            else
            {
                // A request that failed (no answer, as on a lost network) advances the queue too.
                _cmdParsingService.RemoveFromCommandParsingQueue(0);
                _cmdParsingService.ProcessCommandParsingQueue();
                LoadingCenterGrid(false);
            }
        }

        /// <summary>
        /// Puts the radio artist on the station page: the name for the header, the picture, the
        /// biography with its link (kept in the link's Tag) and the suggested artists.
        /// </summary>
        private void FillRadioArtistInfo(RadioArtist radioArtist)
        {
            // This overwrites the field set while parsing. If ArtistName was never filled, the
            // header name becomes whatever RadioArtist starts with, not the previous name.
            _radioArtistName = radioArtist.ArtistName;
            // A null or empty URL clears the picture, and both relative and absolute URLs are
            // accepted. A malformed URL makes the Uri constructor throw, which here reaches the
            // caller's outer catch and advances the queue.
            imgArtistImage.Source = string.IsNullOrEmpty(radioArtist.ArtistImageURL) ? null : new System.Windows.Media.Imaging.BitmapImage(new Uri(radioArtist.ArtistImageURL, UriKind.RelativeOrAbsolute));
            txtArtistBiography.Text = radioArtist.ArtistBiography ?? string.Empty;
            hlbArtistBiographyUrl.Tag = radioArtist.ArtistBiographyURL ?? string.Empty;
            // A null collection is replaced by an empty one, so the suggested list never binds
            // null and old suggestions are cleared.
            ctrlRadioSuggested.LinkItemsSource = radioArtist.SuggestedArtists ?? new ObservableCollection<RadioVisited>();
        }

        /// <summary>
        /// Handles the ParseSiteMapInfoCommandCompleted event of the _cmdParsingService control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments.ParseSiteMapInfoCommandCompletedEventArgs"/> instance containing the event data.</param>
        private void _cmdParsingService_ParseSiteMapInfoCommandCompleted(object sender, ParseSiteMapInfoCommandCompletedEventArgs e)
        {
            // The site info is always kept in _preserveSiteInfo but only applied while the search
            // home is hidden. It is the same list instance that SiteInfoCommandCompleted changes
            // below.
            _preserveSiteInfo = e.Data;
            if (SearchHome.Visibility != Visibility.Visible)
            {
                SiteInfoCommandCompleted(e.Data);
            }
        }

        /// <summary>
        /// Site info command completed.
        /// </summary>
        /// <param name="LastSiteInfo">The last site info.</param>
        private void SiteInfoCommandCompleted(List<LinkVisited> LastSiteInfo)
        {
            if (LastSiteInfo != null && LastSiteInfo.Count > 0)
            {
                DoLog(new LogInfo("SiteMap Count Recieved", "_cmdParsingService_ParseSiteMapInfoCommandCompleted", LogInfo.LogType.LOG_INFO, "Count : " + LastSiteInfo.Count.ToString(CultureInfo.InvariantCulture)));

                this.ListSiteMap = LastSiteInfo;

                // The first entry is the home entry. Its Url becomes HomeUrl, its title moves to
                // the home button's tooltip, and the title is then blanked inside the list.
                // Because ListSiteMap, e.Data and _preserveSiteInfo are one list, that blank title
                // is also in the preserved copy.
                HomeUrl = ListSiteMap.FirstOrDefault().Url;
                System.Windows.Controls.ToolTipService.SetToolTip(HomeButton, ListSiteMap.FirstOrDefault().Title);
                ListSiteMap.FirstOrDefault().Title = string.Empty;
                // To Prevent Binding error i.e the home button should aprear first
                SiteMap.ItemsSource = ListSiteMap;
            }
            else
            {
                DoLog(new LogInfo("SiteMap Count Recieved", "_cmdParsingService_ParseSiteMapInfoCommandCompleted", LogInfo.LogType.LOG_INFO, "Count = 0 or Null Object"));
            }
            // This checks ListSiteMap and not the argument, so a null or empty reply keeps the
            // earlier site map and its buttons visible if an earlier list was set.
            if (ListSiteMap.Count > 0)
            {
                HomeButton.Visibility = Visibility.Visible;
                SiteMap.Visibility = Visibility.Visible;
            }
            else
            {
                HomeButton.Visibility = Visibility.Collapsed;
                SiteMap.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Handles the ParseLinkVistedCommandCompleted event of the _cmdParsingService control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments.ParseLinkVisitedCommandCompletedEventArgs"/> instance containing the event data.</param>
        private void _cmdParsingService_ParseLinkVistedCommandCompleted(object sender, ParseLinkVisitedCommandCompletedEventArgs e)
        {
            // Same pattern as site info: the link is always kept in _preserveLinkVisited and only
            // recorded while the search home is hidden.
            _preserveLinkVisited = e.Data;
            if (SearchHome.Visibility != Visibility.Visible)
            {
                LinkVisitedCommandCompleted(e.Data);
            }
        }

        /// <summary>
        /// Link the vistedCommand completed.
        /// </summary>
        /// <param name="LastLinkVisited">The last site info.</param>
        private void LinkVisitedCommandCompleted(List<string> LastLinkVisited)
        {

            string strURL = string.Empty;
            string strImageURL = string.Empty;
            string strTitle = string.Empty;
            // The type stays at its default when the type entry is empty, unmatched or fails, and
            // the link is saved with that value.
            InitializationParameters.LinkType portalLinkType = default(InitializationParameters.LinkType);
            // Of the entities in the title, only &amp; is turned back into &.
            if (LastLinkVisited != null && LastLinkVisited.Count > 0)
            {
                // LastLinkVisited must hold at least three entries: title, url and type. Indexes 1
                // and 2 are read whenever the list is not empty, and index 1 is read outside the
                // try block.
                if (!string.IsNullOrEmpty(LastLinkVisited[0].ToString(CultureInfo.InvariantCulture))) { strTitle = LastLinkVisited[0].ToString(CultureInfo.InvariantCulture); strTitle = strTitle.Replace("&amp;", "&"); }
                if (!string.IsNullOrEmpty(LastLinkVisited[1].ToString(CultureInfo.InvariantCulture)))
                {
                    strURL = LastLinkVisited[1].ToString(CultureInfo.InvariantCulture);
                    // nav=true is added as the first or a further query parameter. For example,
                    // a/b becomes a/b?nav=true, a/b/ becomes a/b?nav=true after the Replace, and
                    // a?x=1 becomes a?x=1&nav=true. An empty URL stays empty.
                    if (strURL.Contains('?'))
                    {
                        strURL = strURL + "&nav=true";
                    }
                    else
                    {
                        strURL = strURL + "?nav=true";
                        strURL = strURL.Replace("/?nav=true", "?nav=true");
                    }
                }
                try
                {
                    // An empty type entry leaves both the icon path and the type empty or default.
                    if (!string.IsNullOrEmpty(LastLinkVisited[2].ToString(CultureInfo.InvariantCulture)))
                    {
                        var strType = LastLinkVisited[2].ToString(CultureInfo.InvariantCulture);
                        // Types are matched by prefix: the first LinkType name, in the order
                        // GetNames returns them, that the type text starts with wins. So text like
                        // NameSuffix matches an enum name Name and uses the icon RV_Name.png from
                        // the assembly's Icons folder.
                        var strEnum = EnumExtensions.GetNames(null, typeof(InitializationParameters.LinkType)).Where(enumType => strType.StartsWith(enumType)).FirstOrDefault();
                        if (!string.IsNullOrEmpty(strEnum))
                        {
                            strImageURL = "/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/RV_" + strEnum + ".png";
                            // The enum value is found by comparing each value's ToString with the
                            // matched name.
                            portalLinkType = (InitializationParameters.LinkType)EnumExtensions.GetValues(typeof(InitializationParameters.LinkType)).Where(type =>
                                (((InitializationParameters.LinkType)type).ToString()) == (strEnum))
                            .FirstOrDefault();
                        }
                        else
                        {
                            strImageURL = "/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/RV_Default.png";
                        }
                    }
                }
                catch
                {
                    // A two-entry list reaches this catch through index 2 and gets the default
                    // icon. Title and URL are still saved.
                    strImageURL = "/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/RV_Default.png";
                }
                var objLinkVisited = new LinkVisited { Title = strTitle, Url = strURL, ImageUrl = strImageURL, Type = portalLinkType };
                AddLinkVisited(objLinkVisited);
            }
        }

        /// <summary>
        /// Adds the Title link visited.
        /// </summary>
        /// <param name="linkVisited">The link visited.</param>
        private void AddLinkVisited(LinkVisited linkVisited)
        {
            // The link is written to LinksVisited.xml and the whole file read back. That one list
            // instance is then shared by ctrlListBox, ctrlLinksVisited and the back and forward
            // handlers.
            _linkVisitedService.WriteLinkVisited(InitializationParameters.MLRootFolderPath + @"\LinksVisited.xml", linkVisited);
            linksVisited = _linkVisitedService.GetAllLinksVisited(InitializationParameters.MLRootFolderPath + @"\LinksVisited.xml");
            foreach (LinkVisited lv in linksVisited)
            {
                // Titles longer than 25 characters are cut to 23 and padded with two dots, so a
                // 30-character title shows as 23 characters plus "..". A title of exactly 25
                // characters is kept whole.
                if (lv.Title.Length > 25)
                {
                    lv.PartialTitle = lv.Title.Substring(0, 23).PadRight(25, '.');
                }
                else
                {
                    lv.PartialTitle = lv.Title;
                }
            }
            ctrlListBox.LinkItemsSource = linksVisited;
            ctrlLinksVisited.ItemsSource = linksVisited;

            ShowHideRecentVisitedSection(linksVisited);

            if (linksVisited.Count > 0)
            {
                // The first entry of the reread list becomes the selection and PreviousLink. Both
                // flags are cleared before the controls' selections are set from code.
                _fireSelectionChange = false;
                ctrlLinksVisited.SelectedItem = linksVisited.FirstOrDefault();
                PreviousLink = linksVisited.FirstOrDefault();
                if (portalLinks.Count > 0)
                {
                    // The breadcrumb follows the Type of the link just added, not that of the
                    // first list entry. It is set only when portalLinks has entries.
                    ctrlBreadcrumbPortalLinks.SetSelectedItem(linkVisited.Type);
                }
                ctrlListBox.FireSelectionchanged = false;
                ctrlListBox.SelectedLink = linksVisited.FirstOrDefault();
            }
        }

        /// <summary>
        /// Handles the ParseBackCommandCompleted event of the _cmdParsingService control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void _cmdParsingService_ParseBackCommandCompleted(object sender, EventArgs e)
        {
            // The position is found by Title, so with duplicate titles the lowest index wins. Back
            // moves to the next higher index. With a count of 3, index 1 selects 2, index 2
            // reselects 2 without raising the change, and no match (-1) selects index 0.
            LinkVisited currentItem = ctrlListBox.SelectedLink;
            // The recent-visited section's visibility is refreshed before the selection moves.
            ShowHideRecentVisitedSection(linksVisited);

            int currentItemIndex = -1;
            for (int i = 0; i < linksVisited.Count; i++)
            {
                if (linksVisited[i].Title == currentItem.Title)
                {
                    currentItemIndex = i;
                    break;
                }
            }

            if (linksVisited.Count > 0)
            {
                if (currentItemIndex != linksVisited.Count - 1)
                {
                    ctrlListBox.SelectedLink = linksVisited[currentItemIndex + 1];
                }
                else
                {
                    ctrlListBox.FireSelectionchanged = false;
                    ctrlListBox.SelectedLink = linksVisited[linksVisited.Count - 1];
                }
            }
        }

        /// <summary>
        /// Handles the ParseForwardCommandCompleted event of the _cmdParsingService control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void _cmdParsingService_ParseForwardCommandCompleted(object sender, EventArgs e)
        {
            LinkVisited currentItem = ctrlListBox.SelectedLink;
            ShowHideRecentVisitedSection(linksVisited);

            // Title matching works as in the back handler, so duplicate titles also resolve to the
            // lowest index here.
            int currentItemIndex = -1;
            for (int i = 0; i < linksVisited.Count; i++)
            {
                if (linksVisited[i].Title == currentItem.Title)
                {
                    currentItemIndex = i;
                    break;
                }
            }

            if (linksVisited.Count > 0)
            {
                // Forward moves toward newer entries, which have lower indexes. At index 0 the
                // same entry is reselected without raising the selection change. With no match the
                // index is -1 and nothing is selected, as with the Forward button.
                if (currentItemIndex > 0)
                {
                    ctrlListBox.SelectedLink = linksVisited[currentItemIndex - 1];
                }
                else if (currentItemIndex == 0)
                {
                    ctrlListBox.FireSelectionchanged = false;
                    ctrlListBox.SelectedLink = linksVisited[currentItemIndex];
                }
            }
        }



        private void _cmdParsingService_ParseAdRefreshCommandCompleted(object sender, ParseAdRefreshCommandCompletedEventArgs e)
        {
            // A failed refresh leaves the current ads and the substitutions dictionary untouched.
            if (e.Error != null)
            {
                return;
            }

            // The dictionary is refilled before the new advertisements are passed to RefreshAds,
            // on every successful refresh.
            FillInSubstitutionsDictionary();

            RefreshAds(e.Advertisements);
        }


        private void SignInButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception while showing the sign-in page is logged, first as an error and
                // then as a debug line.
                this.ShowSigninPage(false);
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "SignInButton_Click", LogInfo.LogType.LOG_ERROR, string.Empty));
                // The sign-in address is built from InitializationParameters.Source and MachineId
                // only for this log line. It is not requested here.
                DoLog(new LogInfo(string.Format(CultureInfo.InvariantCulture, "url: {0}", "http://portal.example/SignInUserAction.do?ver=" + "VS.2013.08.07.002" + "&" + "action=processSignIn" + InitializationParameters.Source + InitializationParameters.MachineId), "SignInButton_Click", LogInfo.LogType.LOG_DEBUG, string.Empty));
            }
        }

        #region
        /// <summary>
        /// Method call on User profile click
        /// </summary>
        private void UsernameClick()
        {
            try
            {
                // The user home page is loaded first and then the tree switches to the browser
                // item. If LoadPage throws, the switch does not happen and the error is only
                // logged.
                DoLog(new LogInfo("Loading User profile", "UsernameButton_Click", LogInfo.LogType.LOG_INFO, string.Empty));
                LoadPage("http://portal.example/UserHome.do?ver=" + "VS.2013.08.07.002");
                SwitchTo(_browserTreeItem);
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "UsernameButton_Click", LogInfo.LogType.LOG_ERROR, string.Empty));
            }
        }
        #endregion
    }
}
