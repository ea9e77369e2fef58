/*
 * Handles clicks on the station lists (recently visited, recently played, bookmarks, featured and
 * suggested) and the bookmark add and delete buttons of the main page. Each list handler builds a
 * RadioVisited from its control's SelectedLink and hands it to NavigateToSpecifiedRadio. That
 * method either loads the station, from cached _radioArtists data or through _requestsService, or
 * only reselects the station already loaded. The bookmark handlers treat
 * ctrlRadioVisited.LinkItemsSource[0] as the current station. They write or delete it in
 * BookmarkRadios.xml under MLRootFolderPath, move its node inside _radioTreeItem, swap the add and
 * delete buttons, and rebuild the bookmark list from the file with UpdateBookMarks.
 */
#region NameSpaces
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;
using Microsoft.SilverlightMediaFramework.Plugins;
using Microsoft.SilverlightMediaFramework.Utilities;
using Zaldalin.Solsavan.DataGridPlayList.Controls;
using Zaldalin.Solsavan.RadioImageListBox.Controls;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using Zaldalin.Solsavan.CustomTreeView;
using Zaldalin.Solsavan.LinksListBoxControl;
using Zaldalin.Solsavan.CustomTreeView.Controls;
using Zaldalin.Solsavan.DownloadManager;
using System.Windows.Controls.Primitives;
using Zaldalin.Solsavan.Baseplayer.Host.Controls;
using Zaldalin.Solsavan.media.BasePlayer;
using Zaldalin.Solsavan.baseplayer.infrastructure.eventargs;
using Zaldalin.Solsavan.baseplayer.infrastructure;
using Zaldalin.Solsavan.Resource;
using Zaldalin.Lanbevik.Playerapp.Host;
using Zaldalin.Solsavan.Logger;
using System.Xml.Serialization;
using Zaldalin.Solsavan.PopupWindow.Controls;
using Zaldalin.Solsavan.media.LicenseAcquirer;
using System.ComponentModel.DataAnnotations;
using Zaldalin.Solsavan.RecentVisitedRadio.Controls;
using System.Timers;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;

#endregion

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    public partial class MainPage : UserControl, ILogReporter
    {
        /// <summary>
        /// Function to Navigate to specific link
        /// </summary>
        /// <param name="objRadioVisited"></param>
        /// <param name="RequestedUrl"></param>
        private void NavigateToSpecifiedRadio(RadioVisited objRadioVisited, string RequestedUrl)
        {
            // A full load happens when the first recently visited entry (the current station) has
            // a different URL from the one clicked, on the first radio load, or when _activeRadio
            // is empty. For example, with list[0].Url "A", clicking "B" loads B, while clicking
            // "A" later with an active radio only reselects it.
            if ((ctrlRadioVisited.LinkItemsSource != null && ctrlRadioVisited.LinkItemsSource.Count > 0 && objRadioVisited.Url != ctrlRadioVisited.LinkItemsSource[0].Url) || _radioLoadedFirstTime || _activeRadio.Count <= 0)
            {
                // RadioRequested gets the station before the loading state is switched on and
                // before any data is fetched.
                RadioRequested(objRadioVisited);

                LoadingCenterGrid(true);

                // Stations whose artist data is already held in _radioArtists, matched on
                // RadioURL, are loaded from memory with no network request.
                if (_radioArtists.Where(x => x.RadioURL == objRadioVisited.Url).Any())
                {
                    var matchingRadio = new RadioArtist();
                    // FirstOrDefault cannot return null here because the Any check above found at
                    // least one match for the same URL.
                    matchingRadio = _radioArtists.Where(x => x.RadioURL == objRadioVisited.Url).FirstOrDefault();

                    LoadRadioArtist(matchingRadio);
                }
                else
                {
                    // The request uses RequestedUrl, the click's event value, not
                    // objRadioVisited.Url, and passes an empty second argument.
                    _requestsService.Get(RequestedUrl, string.Empty);
                }
            }
            else
            {
                // The station is already loaded, so its list entry and tree node only need to be
                // selected again.
                HighlightPlayingRadio(objRadioVisited);
                // Restarts from the first item when the active playlist differs from the selected
                // tree node in type or name, when nothing is active, or when the player has no
                // current item.
                if (ActivePlaylist != null && (ActivePlaylist.NodeType != ((TreeItem)ctrlTreeView.SelectedItem).NodeType || ActivePlaylist.NodeName != ((TreeItem)ctrlTreeView.SelectedItem).NodeName) || ActivePlaylist == null || ctrlPlayer.Player.CurrentPlaylistItem == null)
                {
                    // Playback restarts at the first track of the radio playlist.
                    PlayFirstRadioPlayListItem();
                }
                else
                {
                    // The current track keeps playing, and the flag the click handlers set to true
                    // before calling this method is cleared here.
                    _playRadioFromTop = false;
                }

            }

            /* for highlighting unselected buttons */
            rectHeaderBottom.Visibility = System.Windows.Visibility.Visible;

        }

        /// <summary>
        /// Shows the station that is already loaded: its entry is selected in the recently played
        /// list and its radio node in the tree, which brings its tracks into the grid.
        /// </summary>
        /// <param name="objRadioVisited">The station clicked</param>
        private void HighlightPlayingRadio(RadioVisited objRadioVisited)
        {
            // The entry is matched by URL, and SelectedLink becomes null when the recently visited
            // list does not hold it.
            ctrlRadioVisited.SelectedLink = ctrlRadioVisited.LinkItemsSource.Where(x => x.Url == objRadioVisited.Url).FirstOrDefault();
            // The tree node is found by the station title, not by its URL, so two stations with
            // the same title resolve to whichever node FindRadioChildItem returns.
            TreeItem radioChildTreeItem = FindRadioChildItem(objRadioVisited.Title);
            if (radioChildTreeItem != null)
            {
                // The node is selected under _radioTreeItem as its parent node.
                ctrlTreeView.SetSelectedItem(radioChildTreeItem, _radioTreeItem);
            }
        }
        
        #region RadioImageList_Click

        /// <summary>
        /// e.Value carries the station URL that is requested on a full load. Title, Url and
        /// ImageUrl are read from the list's SelectedLink, so a selection must exist when a click
        /// arrives.
        /// </summary>
        private void RadioVisited_Click(object sender, CustomEventArgs<string> e)
        {
            // Any exception is logged under the handler's name and not rethrown, so a failed click
            // leaves the page as it was at the point of failure.
            try
            {
                if (!string.IsNullOrWhiteSpace(e.Value))
                {
                    // A click plays directly for a visible My Lanbevik user or a successful trial;
                    // with no trial answer yet the URL is saved and the trial is checked first;
                    // any other trial status sends the user to sign in.
                    if (isVisibleMyLanbevik || (trialPeriodResponse != null && trialPeriodResponse.Status == TrialPeriodResponse.TrialPeriodResponseStatus.success))
                    {
                        // Set before navigating. NavigateToSpecifiedRadio resets it to false when
                        // the clicked station is already playing from the selected tree node.
                        _playRadioFromTop = true;

                        RadioVisited objRadioVisited = new RadioVisited
                        {
                            Title = ctrlRadioVisited.SelectedLink.Title,
                            Url = ctrlRadioVisited.SelectedLink.Url,
                            ImageUrl = ctrlRadioVisited.SelectedLink.ImageUrl
                        };
                        NavigateToSpecifiedRadio(objRadioVisited, e.Value);
                        ctrlFeaturedRadio.SelectedLink = null;

                        // The trial message appears only for trial users, after navigation has
                        // started; a visible My Lanbevik user gets no message.
                        if (trialPeriodResponse != null && trialPeriodResponse.Status == TrialPeriodResponse.TrialPeriodResponseStatus.success)
                        {
                            ShowTrialMessage();
                        }
                    }
                    else if (trialPeriodResponse == null)
                    {
                        // The URL is kept in _featuredRadioUrl, which all five list handlers
                        // share. The ProcessingType passed to CheckTrialPeriod names the list the
                        // click came from.
                        _featuredRadioUrl = e.Value;
                        CheckTrialPeriod(ProcessingType.RadioVisited);
                    }
                    else
                    {
                        // A trial answer other than success shows the sign-in page and switches
                        // the authentication states off; nothing is played.
                        ShowSigninPage(true);
                        SwitchAuthenticationStates(false);
                        ctrlFeaturedRadio.SelectedLink = null;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "RadioVisited_Click", LogInfo.LogType.Error));
            }
        }

        /// <summary>
        /// Works like RadioVisited_Click, but reads the selection from the recently played image
        /// list and passes ProcessingType.RecentlyVisitedRadio when a trial check is needed.
        /// </summary>
        private void RadioRecentlyVisitedImageListBox_Click(object sender, CustomEventArgs<string> e)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(e.Value))
                {
                    if (isVisibleMyLanbevik || (trialPeriodResponse != null && trialPeriodResponse.Status == TrialPeriodResponse.TrialPeriodResponseStatus.success))
                    {
                        _playRadioFromTop = true;

                        RadioVisited objRadioVisited = new RadioVisited
                        {
                            Title = ctrlRadioRecentlyVisitedImageListBox.SelectedLink.Title,
                            Url = ctrlRadioRecentlyVisitedImageListBox.SelectedLink.Url,
                            ImageUrl = ctrlRadioRecentlyVisitedImageListBox.SelectedLink.ImageUrl
                        };
                        NavigateToSpecifiedRadio(objRadioVisited, e.Value);
                        // The recently played list's own selection is cleared after navigation.
                        ctrlRadioRecentlyVisitedImageListBox.SelectedLink = null;

                        if (trialPeriodResponse != null && trialPeriodResponse.Status == TrialPeriodResponse.TrialPeriodResponseStatus.success)
                        {
                            ShowTrialMessage();
                        }
                    }
                    else if (trialPeriodResponse == null)
                    {
                        _featuredRadioUrl = e.Value;
                        CheckTrialPeriod(ProcessingType.RecentlyVisitedRadio);
                    }
                    else
                    {
                        ShowSigninPage(true);
                        SwitchAuthenticationStates(false);
                        ctrlFeaturedRadio.SelectedLink = null;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "RadioRecentlyVisitedImageListBox_Click", LogInfo.LogType.Error));
            }
        }

        /// <summary>
        /// Works like RadioVisited_Click for the bookmark image list and passes
        /// ProcessingType.RadioBookmark when the trial must be checked first.
        /// </summary>
        private void RadioBookmarkImageListBox_Click(object sender, CustomEventArgs<string> e)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(e.Value))
                {
                    if (isVisibleMyLanbevik || (trialPeriodResponse != null && trialPeriodResponse.Status == TrialPeriodResponse.TrialPeriodResponseStatus.success))
                    {
                        _playRadioFromTop = true;

                        RadioVisited objRadioVisited = new RadioVisited
                        {
                            Title = ctrlRadioBookmarkImageListBox.SelectedLink.Title,
                            Url = ctrlRadioBookmarkImageListBox.SelectedLink.Url,
                            ImageUrl = ctrlRadioBookmarkImageListBox.SelectedLink.ImageUrl
                        };
                        NavigateToSpecifiedRadio(objRadioVisited, e.Value);
                        ctrlFeaturedRadio.SelectedLink = null;

                        if (trialPeriodResponse != null && trialPeriodResponse.Status == TrialPeriodResponse.TrialPeriodResponseStatus.success)
                        {
                            ShowTrialMessage();
                        }
                    }
                    else if (trialPeriodResponse == null)
                    {
                        _featuredRadioUrl = e.Value;
                        CheckTrialPeriod(ProcessingType.RadioBookmark);
                    }
                    else
                    {
                        ShowSigninPage(true);
                        SwitchAuthenticationStates(false);
                        ctrlFeaturedRadio.SelectedLink = null;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "RadioBookmarkImageListBox_Click", LogInfo.LogType.Error));
            }
        }

        /// <summary>
        /// Works like RadioVisited_Click for the featured list, with ProcessingType.FeaturedRadio
        /// for the trial check.
        /// </summary>
        private void FeaturedRadio_Click(object sender, CustomEventArgs<string> e)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(e.Value))
                {
                    if (isVisibleMyLanbevik || (trialPeriodResponse != null && trialPeriodResponse.Status == TrialPeriodResponse.TrialPeriodResponseStatus.success))
                    {
                        _playRadioFromTop = true;

                        RadioVisited objRadioVisited = new RadioVisited
                        {
                            Title = ctrlFeaturedRadio.SelectedLink.Title,
                            Url = ctrlFeaturedRadio.SelectedLink.Url,
                            ImageUrl = ctrlFeaturedRadio.SelectedLink.ImageUrl
                        };
                        NavigateToSpecifiedRadio(objRadioVisited, e.Value);
                        ctrlFeaturedRadio.SelectedLink = null;

                        if (trialPeriodResponse != null && trialPeriodResponse.Status == TrialPeriodResponse.TrialPeriodResponseStatus.success)
                        {
                            ShowTrialMessage();
                        }
                    }
                    else if (trialPeriodResponse == null)
                    {
                        _featuredRadioUrl = e.Value;
                        CheckTrialPeriod(ProcessingType.FeaturedRadio);
                    }
                    else
                    {
                        ShowSigninPage(true);
                        SwitchAuthenticationStates(false);
                        ctrlFeaturedRadio.SelectedLink = null;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "FeaturedRadio_Click", LogInfo.LogType.Error));
            }
        }
        /// <summary>
        /// Works like RadioVisited_Click for the suggested list, with ProcessingType.RadioSuggested
        /// for the trial check.
        /// </summary>
        private void RadioSuggested_Click(object sender, CustomEventArgs<string> e)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(e.Value))
                {
                    if (isVisibleMyLanbevik || (trialPeriodResponse != null && trialPeriodResponse.Status == TrialPeriodResponse.TrialPeriodResponseStatus.success))
                    {
                        _playRadioFromTop = true;

                        RadioVisited objRadioVisited = new RadioVisited
                        {
                            Title = ctrlRadioSuggested.SelectedLink.Title,
                            Url = ctrlRadioSuggested.SelectedLink.Url,
                            ImageUrl = ctrlRadioSuggested.SelectedLink.ImageUrl
                        };
                        NavigateToSpecifiedRadio(objRadioVisited, e.Value);
                        ctrlRadioSuggested.SelectedLink = null;

                        if (trialPeriodResponse != null && trialPeriodResponse.Status == TrialPeriodResponse.TrialPeriodResponseStatus.success)
                        {
                            ShowTrialMessage();
                        }
                    }
                    else if (trialPeriodResponse == null)
                    {
                        _featuredRadioUrl = e.Value;
                        CheckTrialPeriod(ProcessingType.RadioSuggested);
                    }
                    else
                    {
                        ShowSigninPage(true);
                        SwitchAuthenticationStates(false);
                        ctrlFeaturedRadio.SelectedLink = null;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "RadioSuggested_Click", LogInfo.LogType.Error));
            }
        }

        #endregion

        #region Events

        #region imgArtistImage_ImageFailed

        /// <summary>
        /// When the artist image fails to load, its source is cleared and the ArtistImage element
        /// is collapsed, so no broken image stays on screen.
        /// </summary>
        private void imgArtistImage_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            imgArtistImage.Source = null;
            ArtistImage.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region BookMarkRadio

        /// <summary>
        /// Bookmarks the current station, taken from the first recently visited entry, so that list
        /// needs at least one entry. The file is written only when no bookmark node with the same
        /// name exists. After a successful write the station's node is moved or created in title
        /// order and switched to.
        /// </summary>
        private void AddBookMarkRadio_Click(object sender, RoutedEventArgs e)
        {
            //if the user is in filter mode. store the value before jumping to All Radios tab to refresh the datagrid 
            //otherwise the datagrid wont update
            bool isFilter = false;
            string filter = string.Empty;
            if (ctrlDataGridPlaylist.PCVSource.Filter != null)
            {

                filter = ctrlSearchBox.Text;
                isFilter = true;
                // The flag is raised only when a filter is active and is lowered at the end of the
                // handler in every case.
                _isAddDeleteBookmark = true;
            }

            bool isAlreadyBookmarked = false;
            TreeItem radioItem = null;

            // When the radio node has no Items, nothing is written and radioItem stays null, so
            // only the bookmark list is refreshed.
            if (_radioTreeItem.Items != null)
            {
                foreach (var item in _radioTreeItem.Items)
                {
                    // Matching is by the node's name, which is the title without the track count.
                    if (item.NodeName == ctrlRadioVisited.LinkItemsSource[0].Title && item.NodeType == TreeItem.Type.LanbeVikRadioBookmark)
                    {
                        isAlreadyBookmarked = true;
                        break;
                    }
                }

                // For a duplicate bookmark nothing is written, radioItem stays null and no switch
                // or filter restore happens.
                if (!isAlreadyBookmarked)
                {
                    FavouriteRadios objBookMarkRadio = new FavouriteRadios
                    {
                        Title = ctrlRadioVisited.LinkItemsSource[0].Title,
                        Url = ctrlRadioVisited.LinkItemsSource[0].Url,
                        ImageUrl = ctrlRadioVisited.LinkItemsSource[0].ImageUrl
                    };
                    // The tree and the buttons change only when WriteBookmarkRadios reports
                    // success, so a failed write leaves the node as a plain radio.
                    bool isWritten = _linkVisitedService.WriteBookmarkRadios(System.IO.Path.Combine(InitializationParameters.MLRootFolderPath, "BookmarkRadios.xml"), objBookMarkRadio);
                    if (isWritten)
                    {
                        //Remove item from Suggested Items
                        radioItem = FindRadioChildItem(objBookMarkRadio.Title);
                        // No existing node carries this title, so a new bookmark node is created,
                        // with the station URL in RadioBookmarkURL.
                        if (radioItem == null)
                        {
                            radioItem = new TreeItem
                            {
                                NodeType = TreeItem.Type.LanbeVikRadioBookmark,
                                Title = objBookMarkRadio.Title,
                                AllowDrop = false,
                                HelpTextVisibility = System.Windows.Visibility.Visible,
                                HelpText = TreeNodes.LanbeVikRadioItemHelpText + objBookMarkRadio.Title + "\"",
                                NodeName = objBookMarkRadio.Title,
                                IsDeleteAllowed = true,
                                RadioBookmarkURL = objBookMarkRadio.Url
                            };

                            // The active icon variant is chosen only when the node is the
                            // ActivePlaylist.
                            if (ActivePlaylist != radioItem)
                                radioItem.XamlIcon = _iconsTree.Resources["RadioBookmarkIcon"] as System.Windows.DataTemplate;
                            else
                                radioItem.XamlIcon = _iconsTree.Resources["RadioBookmarkIconActive"] as System.Windows.DataTemplate;
                        }
                        else
                        {
                            // The existing node is taken out first, so the insert below moves it
                            // to its sorted position instead of adding it twice.
                            _radioTreeItem.Items.Remove(radioItem);

                            radioItem.NodeType = TreeItem.Type.LanbeVikRadioBookmark;
                            radioItem.HelpText = TreeNodes.LanbeVikRadioItemHelpText + radioItem.NodeName + "\"";

                            if (ActivePlaylist != radioItem)
                                radioItem.XamlIcon = _iconsTree.Resources["RadioBookmarkIcon"] as System.Windows.DataTemplate;
                            else
                                radioItem.XamlIcon = _iconsTree.Resources["RadioBookmarkIconActive"] as System.Windows.DataTemplate;
                        }
                        // The insert position comes from sorting the remaining nodes together with
                        // this node by Title.
                        _radioTreeItem.Items.Insert(CalculateNextRadioIndex(radioItem), radioItem);

                        // After a successful bookmark only the delete buttons stay visible, in
                        // both the body and the header.
                        imgAddBookmark.Visibility = System.Windows.Visibility.Collapsed;
                        imgAddBookmarkHeader.Visibility = System.Windows.Visibility.Collapsed;
                        imgDeleteBookmark.Visibility = System.Windows.Visibility.Visible;
                        imgDeleteBookmarkHeader.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            // The bookmark list is read again from the file even when nothing was written, so it
            // shows what the file holds.
            UpdateBookMarks();

            if (radioItem != null)
            {
                // Switching nodes resets the grid, so the saved filter text is put back, the
                // filter is applied again and the summary header is recomputed for the selected
                // node.
                SwitchTo(radioItem);
                if (isFilter)
                {
                    DoLog(new LogInfo("Filter Applied", "AddBookMarkRadio_Click", LogInfo.LogType.Performance));
                    ctrlSearchBox.Text = filter;
                    ctrlDataGridPlaylist.ApplyFilter(filter);
                    SetSummaryHeaderInfo(_selectedTreeItem);

                }
            }

            /* For highlighting unselected buttons */
            rectHeaderBottom.Visibility = System.Windows.Visibility.Visible;

            _isAddDeleteBookmark = false;
        }

        /// <summary>
        /// Returns where treeitem lands when it is added to a copy of the radio nodes and that copy
        /// is sorted by Title. For example, with "Alpha" and "Delta" and a new "Charlie", the
        /// sorted copy is Alpha, Charlie, Delta, so the index is 1. An empty list gives 0. OrderBy
        /// is stable and the new node is added last, so it goes after nodes with an equal title.
        /// The index matches a sorted spot only when the existing nodes are already in Title order.
        /// </summary>
        private int CalculateNextRadioIndex(TreeItem treeitem)
        {
            if (_radioTreeItem.Items.Count > 0)
            {
                var SortedRadio = _radioTreeItem.Items.ToList();
                SortedRadio.Add(treeitem);
                SortedRadio = SortedRadio.OrderBy(x => x.Title).ToList();

                return SortedRadio.IndexOf(treeitem);
            }
            else
                return 0;

        }
            

        /// <summary>
        /// Removes the current station (the first recently visited entry) from the bookmark file
        /// before looking at the tree. The first matching bookmark node turns back into a plain
        /// radio node at the top of the tree and is switched to.
        /// </summary>
        private void DeleteBookMarkRadio_Click(object sender, RoutedEventArgs e)
        {
            //if the user is in filter mode. store the value before jumping to All Radios tab to refresh the datagrid 
            //otherwise the datagrid wont update
            bool isFilter = false;
            string filter = string.Empty;

            if (ctrlDataGridPlaylist.PCVSource.Filter != null)
            {
                filter = ctrlSearchBox.Text;
                isFilter = true;
                _isAddDeleteBookmark = true;
            }


            FavouriteRadios objBookMarkRadio = new FavouriteRadios
            {
                Title = ctrlRadioVisited.LinkItemsSource[0].Title,
                Url = ctrlRadioVisited.LinkItemsSource[0].Url
            };
            // The result of the delete is not checked, so the tree update below runs whether or
            // not the file held the entry.
            _linkVisitedService.DeleteBookmarkRadios(System.IO.Path.Combine(InitializationParameters.MLRootFolderPath, "BookmarkRadios.xml"), objBookMarkRadio);


            bool processed = false;
            if (_radioTreeItem.Items != null)
            {
                foreach (var item in _radioTreeItem.Items)
                {
                    // The match is on name and bookmark type, the same test AddBookMarkRadio_Click
                    // uses to detect a duplicate.
                    if (item.NodeName == ctrlRadioVisited.LinkItemsSource[0].Title && item.NodeType == TreeItem.Type.LanbeVikRadioBookmark)
                    {
                        // The node is taken out so it can be reinserted at the top as a plain
                        // radio node, with the help text and icon of a current radio item.
                        _radioTreeItem.Items.Remove(item);

                        item.NodeType = TreeItem.Type.LanbeVikRadio;
                        item.HelpText = TreeNodes.LanbeVikRadioCurrentItemHelpText + item.NodeName + "\"";
                        if (ActivePlaylist != item)
                            item.XamlIcon = _iconsTree.Resources["RadioIconNormal"] as System.Windows.DataTemplate;
                        else
                            item.XamlIcon = _iconsTree.Resources["RadioIconActive"] as System.Windows.DataTemplate;

                        // Only one plain radio node is kept at the top. For example, with [Radio
                        // X, Bookmark A, Bookmark B], deleting bookmark A removes X and leaves [A,
                        // B], and A then goes in at index 0.
                        if ((_radioTreeItem.Items != null) && (_radioTreeItem.Items.Count > 0) && (_radioTreeItem.Items[0].NodeType == TreeItem.Type.LanbeVikRadio))
                            _radioTreeItem.Items.Remove(_radioTreeItem.Items[0]);
                        _radioTreeItem.Items.Insert(0, item);

                        if (item != null) SwitchTo(item);

                        processed = true;
                        // Leaving the loop right after changing Items keeps the enumeration from
                        // going on over a collection it has just modified.
                        break;
                    }
                }
            }

            /* for display purpose BookMark Icons */
            if (!processed)
            {
                // When no bookmark node matched, the delete buttons stay visible, even though the
                // file delete has already run.
                imgAddBookmark.Visibility = System.Windows.Visibility.Collapsed;
                imgAddBookmarkHeader.Visibility = System.Windows.Visibility.Collapsed;
                imgDeleteBookmark.Visibility = System.Windows.Visibility.Visible;
                imgDeleteBookmarkHeader.Visibility = System.Windows.Visibility.Visible;

            }
            else
            {
                // After a node is turned back into a plain radio, only the add buttons are shown.
                imgAddBookmark.Visibility = System.Windows.Visibility.Visible;
                imgAddBookmarkHeader.Visibility = System.Windows.Visibility.Visible;
                imgDeleteBookmark.Visibility = System.Windows.Visibility.Collapsed;
                imgDeleteBookmarkHeader.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Refreshes the bookmark list from the file, so the deleted station drops out of it.
            UpdateBookMarks();

            // The filter is restored whether or not a node was switched to, unlike in the add
            // handler.
            if (isFilter)
            {
                DoLog(new LogInfo("Filter Applied", "DeleteBookMarkRadio_Click", LogInfo.LogType.Performance));
                ctrlSearchBox.Text = filter;
                ctrlDataGridPlaylist.ApplyFilter(filter);
                SetSummaryHeaderInfo(_selectedTreeItem);
            }

            /* For highlighting unselected buttons */
            rectHeaderBottom.Visibility = System.Windows.Visibility.Visible;

            _isAddDeleteBookmark = false;
        }

        #endregion

        #region RadioList

        /// <summary>
        /// To get featured radios
        /// </summary>
        /// <param name="strFeaturedRadios">URL to get Featured radios</param>
        private void GetFeaturedRadios(string strFeaturedRadios)
        {
            // The source URL is logged with the initialization log type before the list is
            // fetched.
            DoLog(new LogInfo(strFeaturedRadios, "GetFeaturedRadios", LogInfo.LogType.Initialization));
            ObservableCollection<RadioVisited> FeaturedRadioLists = new ObservableCollection<RadioVisited>();
            // The featured list is fetched from the URL through the link service and bound as the
            // featured control's items.
            FeaturedRadioLists = _linkVisitedService.GetFeaturedRadios(strFeaturedRadios);
            ctrlFeaturedRadio.LinkItemsSource = FeaturedRadioLists;
            return;
        }
       
        #endregion

        #region UpdateLists

        /// <summary>
        /// Rebuilds the bookmark image list from BookmarkRadios.xml on every call, sorted by title.
        /// Null fields are replaced with empty strings, so each RadioVisited is built from non-null
        /// strings.
        /// </summary>
        private void UpdateBookMarks()
        {
            //Clear Radio Bookmarks
            ObservableCollection<RadioVisited> objRadioVisitedCollection = new ObservableCollection<RadioVisited>();
            List<FavouriteRadios> objFavouriteRadioList = new List<FavouriteRadios>();
            objFavouriteRadioList = _linkVisitedService.GetAllBookmarkRadios(System.IO.Path.Combine(InitializationParameters.MLRootFolderPath, "BookmarkRadios.xml"));

            // OrderBy uses the default string comparer, so "alpha" sorts before "Zeta" whatever
            // the case.
            objFavouriteRadioList = objFavouriteRadioList.OrderBy(x => x.Title).ToList();

            foreach (var item in objFavouriteRadioList)
            {
                string title = string.Empty;
                string url = string.Empty;
                string imageurl = string.Empty;

                if (item.Title != null) title = item.Title;
                if (item.Url != null) url = item.Url;
                if (item.ImageUrl != null) imageurl = item.ImageUrl;

                objRadioVisitedCollection.Add(new Playerapp.Infrastructure.Objects.RadioVisited(title,url,imageurl));
            }

            // A new collection replaces the old one, so the control rebinds on each call.
            ctrlRadioBookmarkImageListBox.LinkItemsSource = objRadioVisitedCollection;
        }


        /// <summary>
        ///     Update Recently Played Radios
        /// </summary>
        private void UpdateRecentlyPlayedRadios()
        {
            // Loads the entries from RadiosVisited.xml. The same collection instance is bound to
            // both the recently visited and the recently played controls. Its first entry is the
            // current station that NavigateToSpecifiedRadio and both bookmark handlers read.
            ObservableCollection<RadioVisited> objRadioVisitedCollection = new ObservableCollection<RadioVisited>();
            objRadioVisitedCollection = _linkVisitedService.GetAllRadiosVisited(System.IO.Path.Combine(InitializationParameters.MLRootFolderPath, "RadiosVisited.xml"));
            ctrlRadioVisited.LinkItemsSource = objRadioVisitedCollection;
            ctrlRadioRecentlyVisitedImageListBox.LinkItemsSource = objRadioVisitedCollection;
        }

        #endregion

        #endregion
    }
}
