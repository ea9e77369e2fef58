using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Zaldalin.Solsavan.baseplayer.infrastructure;
using Zaldalin.Solsavan.baseplayer.infrastructure.eventargs;
using Zaldalin.Solsavan.CustomTreeView;
using Zaldalin.Solsavan.CustomTreeView.Controls;
using Zaldalin.Solsavan.Logger;
using Zaldalin.Solsavan.ListBoxWithDropDown;
using Zaldalin.Solsavan.ListBoxWithDropDown.Controls;
using Zaldalin.Lanbevik.Playerapp.Infrastructure;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using System.ComponentModel.DataAnnotations;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    /// <summary>
    /// The page class.
    /// </summary>
    public partial class MainPage : UserControl, ILogReporter
    {
        #region URL Link operations
        
        /// <summary>
        /// The search option_ selection changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void searchOption_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the Site and Library scopes reset the suggestion list; any other value of the
            // selector leaves the current suggestions and drop-down as they are.
            if ((string)searchOption.SelectedValue == Solsavan.Resource.LanguageResources.ApplicationStrings.SiteText)
            {
                // Clearing the suggestions, detaching the source and closing the drop-down
                // together keeps results from the old scope from being shown under the new one.
                _suggestions.Clear();
                ctrlSearchBox.ItemsSource = null;
                ctrlSearchBox.IsDropDownOpen = false;
            }
            else if ((string)searchOption.SelectedValue == Solsavan.Resource.LanguageResources.ApplicationStrings.LibraryText)
            {
                _suggestions.Clear();
                ctrlSearchBox.ItemsSource = null;
                ctrlSearchBox.IsDropDownOpen = false;
            }
        }

        /// <summary>
        /// The show hide recent visted section.
        /// </summary>
        /// <param name="linksVisited">The links visited.</param>
        private void ShowHideRecentVisitedSection(ObservableCollection<LinkVisited> linksVisited)
        {
            // The history drop-down and its grid are shown only when at least one visited link
            // exists; an empty list collapses both.
            if (linksVisited.Count > 0)
            {
                GridListBox.Visibility = Visibility.Visible;
                LinksVisitedDropList.Visibility = Visibility.Visible;
            }
            else
            {
                GridListBox.Visibility = Visibility.Collapsed;
                LinksVisitedDropList.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The ctrl breadcrumb portal links_ portal links popup showing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ctrlBreadcrumbPortalLinks_PortalLinksPopupShowing(object sender, CustomEventArgs<bool> e)
        {
            // A true value means the portal links popup is opening, so suggestions are toggled
            // off; closing toggles them back on.
            if (e.Value)
            {
                ToggleBrowserForSuggestions(false);
            }
            else
            {
                ToggleBrowserForSuggestions(true);
            }
        }

        /// <summary>
        /// The ctrl breadcrumb portal links_ portal link clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ctrlBreadcrumbPortalLinks_PortalLinkClicked(object sender, CustomEventArgs<PortalLinkVisitedItem> e)
        {
            if (e.Value != null)
            {
                PortalLinkVisitedItem portalLink = e.Value;
                string url = portalLink.Url;

                try
                {
                    // An empty or whitespace URL is only logged, even for a Personal link that
                    // would not use the URL.
                    if (!string.IsNullOrWhiteSpace(url))
                    {
                        // Signed-out users may follow only Site links; any other type sends them
                        // to the sign-in page instead.
                        if (_isAuthenticated || portalLink.Type == InitializationParameters.LinkType.Site)
                        {
                            // Personal links open the search home view rather than loading their
                            // URL in the browser.
                            if (portalLink.Type == InitializationParameters.LinkType.Personal)
                            {
                                SearchHomeClick();
                            }
                            else
                            {
                                LoadPage(url);
                                SwitchTo(_browserTreeItem);
                            }
                        }
                        else
                        {
                            ShowSigninPage(false);
                        }
                    }
                    else
                    {
                        DoLog(new LogInfo("Portal link visted URL is empty.", "ctrlBreadcrumbPortalLinks_PortalLinkClicked",
                                       LogInfo.LogType.INFO));
                    }
                }
                catch (Exception ex)
                {
                    // The URL is logged separately so the failing address is recorded next to the
                    // exception.
                    DoLog(new LogInfo(ex, "ctrlBreadcrumbPortalLinks_PortalLinkClicked", LogInfo.LogType.ERROR));
                    DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "url: {0}", url), "ctrlBreadcrumbPortalLinks_PortalLinkClicked",
                                       LogInfo.LogType.INFO));
                }
            }
        }
        
        /// <summary>
        /// The links visited_ showing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void LinksVisited_Showing(object sender, RoutedEventArgs e)
        {
            // Opening the history list turns suggestions off; LinksVisited_Closing turns them back
            // on, so the two must stay paired.
            ToggleBrowserForSuggestions(false);

            DownButton.Source = new BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/DownHover.png", UriKind.Relative));

            ShowHideRecentVisitedSection(linksVisited);

            // Entries are matched by Title, so the first entry with an equal title is the one
            // selected, even if a later one was actually visited.
            if (PreviousLink != null)
            {
                int selectedIndex = -1;

                for (int i = 0; i < linksVisited.Count; i++)
                {
                    if (linksVisited[i].Title == PreviousLink.Title)
                    {
                        selectedIndex = i;
                        break;
                    }
                }

                if (linksVisited.Count > 0 && selectedIndex >= 0 && ctrlLinksVisited.SelectedItem != linksVisited[selectedIndex])
                {
                    // Cleared so this programmatic selection is not handled as navigation; the
                    // selection handler skips it once and sets the flag back to true. Not when it
                    // is selected already, as no change would reset the flag.
                    _fireSelectionChange = false;
                    ctrlLinksVisited.SelectedItem = linksVisited[selectedIndex];
                }
            }
        }

        /// <summary>
        /// The links visited_ closing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void LinksVisited_Closing(object sender, RoutedEventArgs e)
        {
            ToggleBrowserForSuggestions(true);
            DownButton.Source = new BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/Down.png", UriKind.Relative));
        }

        /// <summary>
        /// The back button_ mouse enter.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void BackButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // The hover icon appears only when there is history to move through; leaving always
            // restores the normal icon.
            if (linksVisited.Count > 0)
            {
                BackButton.Source = new BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/BackButtonHover.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// The back button_ mouse leave.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void BackButton_MouseLeave(object sender, MouseEventArgs e)
        {
            BackButton.Source = new BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/BackButton.png", UriKind.Relative));
        }

        /// <summary>
        /// The forward button_ mouse enter.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ForwardButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (linksVisited.Count > 0)
            {
                ForwardButton.Source = new BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/ForwardButtonHover.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// The forward button_ mouse leave.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ForwardButton_MouseLeave(object sender, MouseEventArgs e)
        {
            ForwardButton.Source = new BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/ForwardButton.png", UriKind.Relative));
        }

        /// <summary>
        /// The home button_ mouse enter.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void HomeButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover raises the home icon to full opacity; MouseLeave returns it to 0.8.
            HomeButton.Opacity = 1;
        }

        /// <summary>
        /// The home button_ mouse leave.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void HomeButton_MouseLeave(object sender, MouseEventArgs e)
        {
            HomeButton.Opacity = 0.8;
        }

        /// <summary>
        /// The home button_ mouse left button down.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void HomeButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Signed-out clicks are ignored here, unlike the site map, which redirects to login.
            if (_isAuthenticated)
            {
                if (!string.IsNullOrWhiteSpace(HomeUrl))
                {
                    LoadPage(HomeUrl);
                    SwitchTo(_browserTreeItem);

                    if (ListSiteMap.Count > 0)
                    {
                        // Setting the source to null before reassigning the same collection makes
                        // the list rebind and show any changes to ListSiteMap.
                        SiteMap.ItemsSource = null;

                        SiteMap.ItemsSource = ListSiteMap;

                        HomeButton.Visibility = Visibility.Visible;
                        SiteMap.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // With no site map entries both the home button and the site map are
                        // hidden, which also removes this button until entries exist.
                        HomeButton.Visibility = Visibility.Collapsed;
                        SiteMap.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    // Clearing the selection lets the same site map entry be chosen again later.
                    SiteMap.SelectedItem = null;
                    DoLog(new LogInfo("URL is empty.", "HomeButton_MouseLeftButtonDown",
                                   LogInfo.LogType.INFO));
                }
            }
        }

        /// <summary>
        /// The site map_ selection changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void SiteMap_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isAuthenticated)
            {
                if (SiteMap.SelectedItem != null)
                {
                    LinkVisited linkItem = (LinkVisited)SiteMap.SelectedItem;
                    string url = linkItem.Url;

                    try
                    {
                        // Personal entries go to the search home view and skip the URL check, so
                        // an empty URL is fine for them.
                        if (linkItem.Type == InitializationParameters.LinkType.Personal)
                        {
                            SearchHomeClick();
                        }
                        else
                        {
                            if (!string.IsNullOrWhiteSpace(url))
                            {
                                LoadPage(url);
                                SwitchTo(_browserTreeItem);

                                if (ListSiteMap.Count > 0)
                                {
                                    SiteMap.ItemsSource = null;

                                    SiteMap.ItemsSource = ListSiteMap;

                                    HomeButton.Visibility = Visibility.Visible;
                                    SiteMap.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    HomeButton.Visibility = Visibility.Collapsed;
                                    SiteMap.Visibility = Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                // Clearing the selection lets the user pick this entry again after
                                // the empty URL is logged.
                                SiteMap.SelectedItem = null;
                                DoLog(new LogInfo("Album URL is empty.", "SiteMap_SelectionChanged",
                                               LogInfo.LogType.INFO));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DoLog(new LogInfo(ex, "SiteMap_SelectionChanged", LogInfo.LogType.ERROR));
                        DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "url: {0}", url), "SiteMap_SelectionChanged",
                                       LogInfo.LogType.INFO));
                    }
                }
            }
            else
            {
                RedirectToLogin();
            }
        }

        #endregion

        #region Actions

        #region Back and forth

        /// <summary>
        /// The back button_ mouse left button down.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void BackButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The list's current selection, when there is one, becomes the reference point for the
            // step.
            if (ctrlLinksVisited.SelectedItem != null)
            {
                PreviousLink = (LinkVisited)ctrlLinksVisited.SelectedItem;
            }

            ShowHideRecentVisitedSection(linksVisited);

            // Stays -1 when there is no reference link or its title is not in the list.
            int selectedIndex = -1;
            
            if (PreviousLink != null)
            {
                for (int i = 0; i < linksVisited.Count; i++)
                {
                    if (linksVisited[i].Title == PreviousLink.Title)
                    {
                        selectedIndex = i;
                        break;
                    }
                }
            }

            if (linksVisited.Count > 0)
            {
                // Back moves to the next higher index. With 5 entries and index 2 selected, entry
                // 3 is chosen. With index -1, entry 0 is chosen.
                if (selectedIndex != linksVisited.Count - 1)
                {
                    _fireSelectionChange = true;

                    ctrlLinksVisited.SelectedItem = linksVisited[selectedIndex + 1];
                }
                else if (ctrlLinksVisited.SelectedItem != linksVisited[linksVisited.Count - 1])
                {
                    // Already at the last entry (index 4 of 5): it is reselected without
                    // navigating, because the flag makes the handler skip it. Not when it is
                    // selected already, as no change would reset the flag.
                    _fireSelectionChange = false;

                    ctrlLinksVisited.SelectedItem = linksVisited[linksVisited.Count - 1];
                }
            }
        }

        /// <summary>
        /// The forward button_ mouse left button down.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ForwardButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ctrlLinksVisited.SelectedItem != null)
            {
                PreviousLink = (LinkVisited)ctrlLinksVisited.SelectedItem;
            }

            ShowHideRecentVisitedSection(linksVisited);
            
            int selectedIndex = -1;

            if (PreviousLink != null)
            {
                for (int i = 0; i < linksVisited.Count; i++)
                {
                    if (linksVisited[i].Title == PreviousLink.Title)
                    {
                        selectedIndex = i;
                        break;
                    }
                }
            }
            if (linksVisited.Count > 0)
            {
                // Forward moves to the next lower index: index 2 selects entry 1.
                if (selectedIndex > 0)
                {
                    _fireSelectionChange = true;

                    ctrlLinksVisited.SelectedItem = linksVisited[selectedIndex - 1];
                }
                else if (selectedIndex != -1 && ctrlLinksVisited.SelectedItem != linksVisited[selectedIndex])
                {
                    _fireSelectionChange = false;

                    ctrlLinksVisited.SelectedItem = linksVisited[selectedIndex];
                }
            }
        }

        /// <summary>
        /// The ctrl links visited_ selection changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ctrlLinksVisited_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the flag is false the change came from code, so it is skipped and the flag is
            // reset to true; every code path that clears the flag relies on this single reset.
            if (_fireSelectionChange)
            {
                if (_isAuthenticated)
                {
                    if (ctrlLinksVisited.SelectedItem != null)
                    {
                        LinkVisited linkItem = (LinkVisited)ctrlLinksVisited.SelectedItem;

                        // Recording the link here keeps the back and forward steps anchored to the
                        // page actually opened.
                        PreviousLink = (LinkVisited)ctrlLinksVisited.SelectedItem;

                        string url = linkItem.Url;

                        try
                        {
                            if (!string.IsNullOrWhiteSpace(url))
                            {
                                if (portalLinks.Count > 0)
                                {
                                    ctrlBreadcrumbPortalLinks.SetSelectedItem(linkItem.Type);
                                }
                                
                                if (linkItem.Type == InitializationParameters.LinkType.Personal)
                                {
                                    // For Personal links _addToRecentlyVisited is cleared before
                                    // SearchHomeClick, while other links set _switchToWebBrowser
                                    // before LoadPage; both flags are read outside this method.
                                    _addToRecentlyVisited = false;
                                    
                                    SearchHomeClick();
                                    
                                    // The history popup is closed on both branches once navigation
                                    // has begun.
                                    LinksVisited_PopupMenuTarget.Close();
                                }
                                else
                                {
                                    _switchToWebBrowser = true;
                                    
                                    LoadPage(url);
                                    SwitchTo(_browserTreeItem);
                                    LinksVisited_PopupMenuTarget.Close();

                                    ToggleBrowserForSuggestions(true);
                                }
                            }
                            else
                            {
                                DoLog(new LogInfo("Album URL is empty.", "ctrlLinksVisited_SelectionChanged",
                                               LogInfo.LogType.INFO));
                            }
                        }
                        catch (Exception ex)
                        {
                            DoLog(new LogInfo(ex, "ctrlLinksVisited_SelectionChanged", LogInfo.LogType.ERROR));
                            DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "url: {0}", url), "ctrlLinksVisited_SelectionChanged",
                                           LogInfo.LogType.INFO));
                        }
                    }
                }
                else
                {
                    RedirectToLogin();
                }
            }
            else
            {
                _fireSelectionChange = true;
            }
        }

        #endregion



        #region Tools

        /// <summary>
        /// The user drop down_ selection changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void UserDropDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (UserDropDown.SelectedItem != null)
            {
                // Selections are compared against localized display strings, so a value matching
                // neither string does nothing but is still cleared.
                if ((string)UserDropDown.SelectedValue == TopPopupMenu.FileMenu.Titles.MyLanbevik)
                {
                    UsernameClick();
                }
                else if ((string)UserDropDown.SelectedValue == Solsavan.Resource.LanguageResources.ApplicationStrings.signoutText)
                {
                    SignOut(true);
                }

                // Resetting to null lets the same entry be chosen again. It raises
                // SelectionChanged once more, and the null check above ignores that.
                UserDropDown.SelectedItem = null;
            }
        }

        #endregion

        #region Popup menu

        /// <summary>
        /// The user drop down_ drop down opened.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void UserDropDown_DropDownOpened(object sender, EventArgs e)
        {
            ToggleBrowserForSuggestions(false);
        }

        /// <summary>
        /// The user drop down_ drop down closed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void UserDropDown_DropDownClosed(object sender, EventArgs e)
        {
            ToggleBrowserForSuggestions(true);
        }

        /// <summary>
        /// The bg user name_ mouse left button down.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void bgUserName_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the user name area opens the same drop-down as its arrow.
            UserDropDown.IsDropDownOpen = true;
        }

        /// <summary>Handles the File menu on show event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ctrl_File_PopUpMenu_Shown(object sender, RoutedEventArgs e)
        {
            // Items are addressed by position: the first two File items need a signed-in user, so
            // reordering the menu changes which items are gated.
            if (_isAuthenticated)
            {
                ctrl_File_PopUpMenu.PopupMenuItem(0).IsEnabled = true;
                ctrl_File_PopUpMenu.PopupMenuItem(1).IsEnabled = true;
            }
            else
            {
                ctrl_File_PopUpMenu.PopupMenuItem(0).IsEnabled = false;
                ctrl_File_PopUpMenu.PopupMenuItem(1).IsEnabled = false;
            }

            // Setting false and then true forces a change even when the target is already checked,
            // so its checked state is applied again on every show.
            File_PopupMenuTarget.IsChecked = false;
            File_PopupMenuTarget.IsChecked = true;


            ToggleBrowserForSuggestions(false);
        }

        /// <summary>Handles the File menu on close event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ctrl_File_PopUpMenu_Closing(object sender, RoutedEventArgs e)
        {
            // Each Closing handler unchecks its target and turns suggestions back on, mirroring
            // its Shown or Showing handler.
            File_PopupMenuTarget.IsChecked = false;

            ToggleBrowserForSuggestions(true);
        }

        /// <summary>
        /// The ctrl_ edit_ pop up menu_ shown.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ctrl_Edit_PopUpMenu_Shown(object sender, RoutedEventArgs e)
        {
            Edit_PopupMenuTarget.IsChecked = false;
            Edit_PopupMenuTarget.IsChecked = true;


            ToggleBrowserForSuggestions(false);
        }

        /// <summary>
        /// The ctrl_ edit_ pop up menu_ closing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ctrl_Edit_PopUpMenu_Closing(object sender, RoutedEventArgs e)
        {
            Edit_PopupMenuTarget.IsChecked = false;

            ToggleBrowserForSuggestions(true);
        }

        /// <summary>
        /// The ctrl_ lanbevik pop up menu_ shown.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ctrl_Lanbevik_PopUpMenu_Shown(object sender, RoutedEventArgs e)
        {
            // Items 0 to 5 of this menu are all gated on sign-in; the count must match the menu's
            // items or PopupMenuItem is asked for a position that may not exist.
            if (_isAuthenticated)
            {
                ctrl_Lanbevik_PopUpMenu.PopupMenuItem(0).IsEnabled = true;
                ctrl_Lanbevik_PopUpMenu.PopupMenuItem(1).IsEnabled = true;
                ctrl_Lanbevik_PopUpMenu.PopupMenuItem(2).IsEnabled = true;
                ctrl_Lanbevik_PopUpMenu.PopupMenuItem(3).IsEnabled = true;
                ctrl_Lanbevik_PopUpMenu.PopupMenuItem(4).IsEnabled = true;
                ctrl_Lanbevik_PopUpMenu.PopupMenuItem(5).IsEnabled = true;
               }
            else
            {
                ctrl_Lanbevik_PopUpMenu.PopupMenuItem(0).IsEnabled = false;
                ctrl_Lanbevik_PopUpMenu.PopupMenuItem(1).IsEnabled = false;
                ctrl_Lanbevik_PopUpMenu.PopupMenuItem(2).IsEnabled = false;
                ctrl_Lanbevik_PopUpMenu.PopupMenuItem(3).IsEnabled = false;
                ctrl_Lanbevik_PopUpMenu.PopupMenuItem(4).IsEnabled = false;
                ctrl_Lanbevik_PopUpMenu.PopupMenuItem(5).IsEnabled = false;
            }

            Lanbevik_PopupMenuTarget.IsChecked = false;
            Lanbevik_PopupMenuTarget.IsChecked = true;


            ToggleBrowserForSuggestions(false);
        }

        /// <summary>
        /// The ctrl_ lanbevik pop up menu_ closing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ctrl_Lanbevik_PopUpMenu_Closing(object sender, RoutedEventArgs e)
        {
            Lanbevik_PopupMenuTarget.IsChecked = false;

            ToggleBrowserForSuggestions(true);
        }

        /// <summary>
        /// The ctrl_ playlist_ pop up menu_ showing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ctrl_Playlist_PopUpMenu_Showing(object sender, RoutedEventArgs e)
        {
            ToggleBrowserForSuggestions(false);

            // When authentication checking is switched off, the menu acts as if signed in.
            if (!InitializationParameters.IsCheckAuthentication || _isAuthenticated)
            {
                // Items 1 to 3 need a selected tree node whose type is File; item 0 is enabled
                // whenever the user may use the menu at all.
                if (ctrlTreeView.SelectedItem == null ||
                    ((TreeItem)(ctrlTreeView.ContainerFromItem(ctrlTreeView.SelectedItem) as TreeViewItemExtended).Header).NodeType != TreeItem.Type.File)
                {
                    ctrl_Playlist_PopUpMenu.PopupMenuItem(0).IsEnabled = true;
                    ctrl_Playlist_PopUpMenu.PopupMenuItem(1).IsEnabled = false;
                    ctrl_Playlist_PopUpMenu.PopupMenuItem(2).IsEnabled = false;
                    ctrl_Playlist_PopUpMenu.PopupMenuItem(3).IsEnabled = false;
                }
                else
                {
                    ctrl_Playlist_PopUpMenu.PopupMenuItem(0).IsEnabled = true;
                    ctrl_Playlist_PopUpMenu.PopupMenuItem(1).IsEnabled = true;
                    ctrl_Playlist_PopUpMenu.PopupMenuItem(2).IsEnabled = true;
                    ctrl_Playlist_PopUpMenu.PopupMenuItem(3).IsEnabled = true;
                }
            }
            else
            {
                // Signed out with checking on, every playlist item is disabled, including item 0.
                ctrl_Playlist_PopUpMenu.PopupMenuItem(0).IsEnabled = false;
                ctrl_Playlist_PopUpMenu.PopupMenuItem(1).IsEnabled = false;
                ctrl_Playlist_PopUpMenu.PopupMenuItem(2).IsEnabled = false;
                ctrl_Playlist_PopUpMenu.PopupMenuItem(3).IsEnabled = false;
                
            }
            // Unlike the other menus, the target is rechecked after suggestions are toggled off
            // and the items are set; the order has no effect on the items.
            Playlist_PopupMenuTarget.IsChecked = false;
            Playlist_PopupMenuTarget.IsChecked = true;
        }

        /// <summary>
        /// The ctrl_ playlist_ pop up menu_ closing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ctrl_Playlist_PopUpMenu_Closing(object sender, RoutedEventArgs e)
        {
            Playlist_PopupMenuTarget.IsChecked = false;
            ToggleBrowserForSuggestions(true);
        }

        /// <summary>
        /// The ctrl_ tools_ pop up menu_ showing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ctrl_Tools_PopUpMenu_Showing(object sender, RoutedEventArgs e)
        {
            Tools_PopupMenuTarget.IsChecked = false;

            Tools_PopupMenuTarget.IsChecked = true;


            ToggleBrowserForSuggestions(false);
        }

        /// <summary>
        /// The ctrl_ tools_ pop up menu_ closing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ctrl_Tools_PopUpMenu_Closing(object sender, RoutedEventArgs e)
        {
            Tools_PopupMenuTarget.IsChecked = false;

            ToggleBrowserForSuggestions(true);
        }

        /// <summary>
        /// The ctrl_ help_ pop up menu_ showing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ctrl_Help_PopUpMenu_Showing(object sender, RoutedEventArgs e)
        {
            Help_PopupMenuTarget.IsChecked = false;

            Help_PopupMenuTarget.IsChecked = true;


            ToggleBrowserForSuggestions(false);
        }

        /// <summary>
        /// The ctrl_ help_ pop up menu_ closing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ctrl_Help_PopUpMenu_Closing(object sender, RoutedEventArgs e)
        {
            Help_PopupMenuTarget.IsChecked = false;

            ToggleBrowserForSuggestions(true);
        }

        #endregion

        #endregion
    }
}
