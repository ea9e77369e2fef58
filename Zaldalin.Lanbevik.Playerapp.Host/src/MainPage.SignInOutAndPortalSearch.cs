/*
 * Handles the main page's signed-in and signed-out states and its portal search boxes. Sign-in
 * dialog fields go to the authentication service. Its completion handler either shows the returned
 * error text or closes the popup and calls SwitchAuthenticationStates(true, ...). Sign-out and
 * broken-session completions call SwitchAuthenticationStates(false) and may load a portal page.
 * SwitchAuthenticationStates is where _authId and _isAuthenticated are stored here, and it adds or
 * removes the personal portal links and tree entries based on the shared isVisibleMyLanbevik flag,
 * so that flag must be set before each call. The search handlers act only while _isAuthenticated
 * is true, and they either filter the media library or build a portal search URL and show it in
 * the browser view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Microsoft.SilverlightMediaFramework.Core;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Zaldalin.Lanbevik.Playerapp.Infrastructure;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using Zaldalin.Solsavan.CustomTreeView;
using static Zaldalin.Solsavan.DownloadManager.DownloadableContent;
using Zaldalin.Solsavan.ListBoxWithDropDown;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;
using Microsoft.SilverlightMediaFramework.Utilities;
using Microsoft.SilverlightMediaFramework.Utilities.Extensions;
using Path = System.IO.Path;
using Zaldalin.Solsavan.Resource.LanguageResources;


using Zaldalin.Solsavan.PopupWindow.Controls;

using Microsoft.SilverlightMediaFramework.Plugins;

using Zaldalin.Solsavan.Logger;
namespace Zaldalin.Lanbevik.Playerapp.Host
{
    public partial class MainPage: UserControl ,ILogReporter 
    {
         #region Sign Out Client
        /// <summary>
        /// Resets the page to its signed-out state. With isLoadSignOutPage true, the portal logout
        /// page is loaded first. The broken-session handler passes false and loads its own redirect
        /// afterwards. The player, playlist grid, radio and streaming icons, downloads, dynamic
        /// tree, sharelists and timed playlists are then cleared in turn. Any exception stops the
        /// remaining steps and is logged together with the logout URL.
        /// </summary>
        private void SignOut(bool isLoadSignOutPage = true)
        {
            try
            {               
                if (isLoadSignOutPage)
                {
                    LoadPage(@"http://portal.example/logoutUserAction.do?ver=VS.2013.08.07.002&action=logout");
                }
                ShowSigninPage(false);
                // Clearing the flag first lets SwitchAuthenticationStates remove the MyLanbevik
                // and Sharelist links and the add-playlist tree entry.
                isVisibleMyLanbevik = false;
                SwitchAuthenticationStates(false);
                ClearPlayer();
                // The playing marker is removed before the grid is given a new, empty paged view.
                ctrlDataGridPlaylist.SetPlayingItem(null);
                ctrlDataGridPlaylist.PCVSource = new PagedCollectionView(new List<PlaylistItem>());
                // Only radio bookmarks and the current-playing radio entry get their normal icons
                // back; other radio children keep theirs.
                if (_radioTreeItem.Items != null && _radioTreeItem.Items.Count > 0)
                {
                    foreach (TreeItem bItem in _radioTreeItem.Items)
                    {
                        if (bItem.NodeType == TreeItem.Type.RadioBookmark)
                            bItem.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioBookmarkIcon"];
                        else if (bItem.NodeType == TreeItem.Type.RadioCurrentPlayingItem)
                            bItem.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioIconNormal"];
                    }
                }
                _radioLoadedFirstTime = true;
                _streamingTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["StreamingIconNormal"];
                // Downloads are paused with the UserRequest reason, not cancelled, so they stay in
                // the downloader.
                ctrlDownloader.PauseAllDownloadFiles(DownloadPauseType.UserRequest);
                _dynamicPlaylistService.ClearDynamicTree();
                // Sharelist and timed-playlist cleanup runs only when the tree already has an
                // items source.
                if (ctrlTreeView.ItemsSource != null)
                {
                    if (_sharelistTreeItem.Items != null)
                    {
                        _sharelistTreeItem.Items.Clear();
                    }

                    //Remove timed playlist
                    int nTotItems = _playlistTreeItem.Items.Count;
                    int iItems = 0;
                    // Removes items in place using a read index. The loop runs once per original
                    // item, and iItems advances only past kept items, so after a removal the next
                    // item is checked at the same index. Example: [Timed, Normal, TimedServer]:
                    // step 0 removes index 0, step 1 keeps Normal and moves to index 1, step 2
                    // removes TimedServer, leaving [Normal].
                    for (int iCnt = 0; iCnt < nTotItems; iCnt++)
                    {
                        try
                        {
                            if (_playlistTreeItem.Items[iItems].NodeType == TreeItem.Type.TimedPlaylist ||
                                _playlistTreeItem.Items[iItems].NodeType == TreeItem.Type.TimedServerPlaylist)
                            {
                                _playlistTreeItem.Items.RemoveAt(iItems);
                            }
                            else
                            {
                                iItems += 1;
                            }
                        }
                        catch
                        { }
                    }
                }

            }
            catch (Exception exc)
            {
                // Logged under the sign-out button's name and with the logout URL, even when
                // isLoadSignOutPage was false.
                this.DoLog(new LogInfo(exc,"SignOutButton_Click",LogInfo.LogType.Error ));
                this.DoLog(new LogInfo( string.Format(CultureInfo.InvariantCulture, "url: {0}", @"http://portal.example/logoutUserAction.do?ver=VS.2013.08.07.002&action=logout" ),  "SignOutButton_Click"));
            }
        }
        /// <summary>
        /// Handles the service's answer to a sign-out request. A transport error (e.Error) only
        /// logs and shows an error, and the authentication state stays unchanged. Any other answer,
        /// including one that carries an error code or message, ends with the page switched to
        /// signed out.
        /// </summary>
        void _authService_SignOutRequestCompleted(object sender, SignOutRequestCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                this.DoLog(new LogInfo(e.Error,"_authService_SignOutRequestCompleted",LogInfo.LogType.Error));
                ShowError(ApplicationStrings.SignOutErrorText + e.Error.Message, false);
            }
            else
            {
                // If either field is non-blank, the text shown is code, colon, message; for
                // example, code E1 and message Denied show E1:Denied. This does not stop the
                // redirect or the state switch below.
                if (!string.IsNullOrWhiteSpace(e.Response.ErrorMessage) || !string.IsNullOrWhiteSpace(e.Response.ErrorCode))
                {
                    string errorString = String.Format(CultureInfo.InvariantCulture, "{0}{1}",
                        (e.Response.ErrorCode + ":") ?? "",
                        e.Response.ErrorMessage);
                    ShowError(errorString, false);
                }
                try
                {
                    // A failing redirect load is logged with its URL and does not skip the state
                    // switch that follows.
                    if (e.Response.Redirect != null)
                        LoadPage(e.Response.Redirect.ToString());                    
                }
                catch (Exception ex)
                {
                    this.DoLog(new LogInfo(ex,"_authService_SignOutRequestCompleted",LogInfo.LogType.Error));
                    this.DoLog(new LogInfo( string.Format(CultureInfo.InvariantCulture, "url: {0}", e.Response.Redirect),  "_authService_SignOutRequestCompleted"));
                }
                isVisibleMyLanbevik = false;
                SwitchAuthenticationStates(false);
            }
        }
        #endregion Sign Out Client

        #region Signin Client
        /// <summary> Executes when each of the child signin buttons are clicked </summary>   
        private void _dialog_SigninButtonClicked(object sender, SignInEventArgs e)
        {

            // Passes the dialog's field values straight to the authentication service without
            // checking them. The popup stays open here; _authService_SignInRequestCompleted closes
            // it only when the response has no error code or message.
            _authService.SignInAsync(e.Fields);

        }

        /// <summary> Fires when the authentication service is finished with a sign in request </summary>
        /// <param name="sender">AuthenticationService that fired the event</param>
        /// <param name="e">Contains the Response and any possible Error</param>
        void _authService_SignInRequestCompleted(object sender, SignInRequestCompletedEventArgs e)
        {   
            this.DoLog(new LogInfo("Sign in request completed",  "_authService_SignInRequestCompleted", LogInfo.LogType.Debug));
            // A transport error shows the message and leaves both the popup and the authentication
            // state as they are.
            if (e.Error != null)
            {
                this.DoLog(new LogInfo(e.Error, "_authService_SignInRequestCompleted", LogInfo.LogType.Error));
                ShowError(ApplicationStrings.SigninErrorText + e.Error.Message, false);
            }
            else
            {
                try
                {
                    // The redirect is loaded and the browser view selected before the error fields
                    // are checked, so a response with both a redirect and an error still
                    // navigates.
                    if (e.Response.Redirect != null)
                    {
                        LoadPage(e.Response.Redirect.ToString());
                        SwitchTo(_browserTreeItem);
                    }
                }
                catch (Exception ex)
                {
                    this.DoLog(new LogInfo(ex, "_authService_SignInRequestCompleted", LogInfo.LogType.Error));
                    this.DoLog(new LogInfo( string.Format(CultureInfo.InvariantCulture, "url: {0}", e.Response.Redirect),  "_authService_SignInRequestCompleted"));
                }
                // Any error code or message keeps the popup open and no state switch happens. Only
                // a clean response closes the popup with Ok and switches to signed in, using the
                // returned AuthId and e.Data.Username.
                if (!string.IsNullOrWhiteSpace(e.Response.ErrorMessage) || !string.IsNullOrWhiteSpace(e.Response.ErrorCode))
                {
                    string errorString = String.Format(CultureInfo.InvariantCulture, "{0}{1}",
                        (e.Response.ErrorCode + ":") ?? "",
                        e.Response.ErrorMessage);
                    ShowError(errorString, false);
                }
                else
                {                  
                    ctrlPopupWindow.Close(PopupWindowResultType.Ok);
                    // Personal links and tree entries are added only if isVisibleMyLanbevik is
                    // already true; this handler does not set the flag.
                    SwitchAuthenticationStates(true, e.Response.AuthId, e.Data.Username);
                }
            }
        }
        #endregion Signin Client
        /// <summary>
        /// Handles the result of parsing a broken-session command. Apart from a transport error,
        /// every result signs the page out without loading the logout page and then loads the
        /// returned redirect, if there is one.
        /// </summary>
        private void _cmdParsingService_ParseBrokenSessionCommandCompleted(object sender, ParseBrokenSessionCommandCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                this.DoLog(new LogInfo(e.Error, "_cmdParsingService_ParseBrokenSessionCommandCompleted", LogInfo.LogType.Error));
                // With a transport error the page is not signed out; the error is only logged and
                // shown.
                ShowError(ApplicationStrings.PortalParsingErrorText + e.Error.Message, false);
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(e.Data.ErrorMessage) || !string.IsNullOrWhiteSpace(e.Data.ErrorCode))
                {
                    string errorString = String.Format(CultureInfo.InvariantCulture, "{0}{1}",
                        (e.Data.ErrorCode + ":") ?? "",
                        e.Data.ErrorMessage);
                    ShowError(errorString, false);
                }

                // isVisibleMyLanbevik must be false before SwitchAuthenticationStates(false). The
                // removal of the personal links and tree entries only runs when that flag is
                // false.
                isVisibleMyLanbevik = false;
                SwitchAuthenticationStates(false);
                // SignOut clears the flag and calls SwitchAuthenticationStates(false) again. The
                // second pass finds the links and the add-playlist entry already gone, because
                // each removal looks its item up first.
                SignOut(isLoadSignOutPage: false);
                try
                {
                    // The redirect is loaded only after the full reset. A failure is logged with
                    // the URL and leaves the page signed out.
                    if (e.Data.Redirect != null)
                        LoadPage(e.Data.Redirect.ToString());                    
                }
                catch (Exception ex)
                {
                    this.DoLog(new LogInfo(ex, "_cmdParsingService_ParseBrokenSessionCommandCompleted", LogInfo.LogType.Error));
                    this.DoLog(new LogInfo( string.Format(CultureInfo.InvariantCulture, "url: {0}", e.Data.Redirect),  "_cmdParsingService_ParseBrokenSessionCommandCompleted"));
                }
            }
        }
        
        /// <summary>
        /// Switches the UI between signed in and signed out. authId and username default to empty,
        /// so a plain SwitchAuthenticationStates(false) stores an empty _authId and blanks the user
        /// name. The personal links and tree entries depend on isVisibleMyLanbevik as well as
        /// isAuthenticated: signing in adds them only when the flag is true, and signing out
        /// removes them only when it is false.
        /// </summary>
        void SwitchAuthenticationStates(bool isAuthenticated, string authId = "",string username="")
        {
            if (isAuthenticated)
            {
                // The fields are stored before any UI work, so an exception in the inserts below
                // still leaves the page counted as authenticated.
                _authId = authId;
                _isAuthenticated = isAuthenticated;
                // Personal portal links and tree entries are added only while isVisibleMyLanbevik
                // is set. Each link is first looked up by its friendly name so a repeated sign-in
                // does not add a duplicate link.
                if (isVisibleMyLanbevik)
                {
                    //Visible MyLanbevik and Sharelist
                    PortalLinkVisitedItem portalLinkItem = ctrlBreadcrumbPortalLinks.PortalLinks.Where(x => x.Title == TopPopupMenu.FileMenu.Titles.MyLanbevik).FirstOrDefault();
                    if (portalLinkItem == null)
                    {
                        ctrlBreadcrumbPortalLinks.PortalLinks.Insert(3, new PortalLinkVisitedItem(TopPopupMenu.FileMenu.Titles.MyLanbevik, @"http://portal.example/UserHome.do?ver=VS.2013.08.07.002",
                                       "Icons/PortalLinks/my_lanbevik_light.png", "Icons/PortalLinks/my_lanbevik_dark.png", InitializationParameters.LinkType.MyLanbevik, false));
                    }
                    portalLinkItem = null;
                    portalLinkItem = ctrlBreadcrumbPortalLinks.PortalLinks.Where(x => x.Title == TopPopupMenu.FileMenu.Titles.Sharelist).FirstOrDefault();
                    if (portalLinkItem == null)
                    {
                        // Position 5 is counted after the MyLanbevik insert above, so the order of
                        // these two inserts matters.
                        ctrlBreadcrumbPortalLinks.PortalLinks.Insert(5, new PortalLinkVisitedItem(TopPopupMenu.FileMenu.Titles.Sharelist, @"http://portal.example/playlist.do?ver=VS.2013.08.07.002&action=playlistHome",                                                 "Icons/PortalLinks/sharelists_light.png", "Icons/PortalLinks/sharelists_dark.png", InitializationParameters.LinkType.SharelistsMyLanbevik, false));
                    }

                    AddShareListItem();


                    ObservableCollection<TreeItem> _services = ctrlTreeView.ItemsSource as ObservableCollection<TreeItem>;
                    // The add-playlist entry is inserted as root item 5 of the tree. The sign-out
                    // branch finds it again by its AddForPlaylist node type, not by position.
                    _services.Insert(5, new TreeItem()
                    {
                        NodeType = TreeItem.Type.AddForPlaylist,
                        Image = new Uri("Icons/AddPlaylist.png", UriKind.Relative),
                        Title = TreeNodes.LanbeVikAddPlaylist,                        
                        AllowDrop = false,                        
                        HelpTextVisibility = Visibility.Collapsed,
                        NodeName = TreeNodes.LanbeVikAddPlaylist,
                        IsDeleteAllowed = false,
                        IsButtonItem = true,
                        IsShowSeparator = true
                    });                     
                }
                // These controls are set on every signed-in call, whether or not the personal
                // entries were added above.
                SignInButton.IsEnabled = false;
                SignInButton.Visibility = System.Windows.Visibility.Collapsed;
               
                bgUserName.Visibility = System.Windows.Visibility.Visible;
                UserName.Text = username ;

                // A signed-in state with a user name shows the user drop-down with MyLanbevik and
                // sign-out options. Without a name, the sign-in controls stay visible.
                if (!string.IsNullOrEmpty(username))
                {
                    UserDropDownOptionList = new List<string> { TopPopupMenu.FileMenu.Titles.MyLanbevik, ApplicationStrings.signoutText };

                    UserDropDown.ItemsSource = UserDropDownOptionList;
                    SignInButton.Visibility = System.Windows.Visibility.Collapsed;
                    UserDropDown.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    // Without a user name, the controls go back to the signed-out look. _authId
                    // and _isAuthenticated keep the values set above, so searches still run.
                    SignInButton.IsEnabled = true;
                    SignInButton.Visibility = System.Windows.Visibility.Visible;
                    SignInButton.Visibility = System.Windows.Visibility.Visible;
                    UserDropDown.Visibility = System.Windows.Visibility.Collapsed;
                    bgUserName.Visibility = System.Windows.Visibility.Collapsed;
                    UserName.Text = username;
                    Flag.Source = null;
                    Flag.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {                
                // Mirrors the sign-in branch. Each link and the add-playlist entry is looked up
                // first, so a call when nothing was added leaves the link list and tree unchanged.
                if (!isVisibleMyLanbevik)
                {
                    //Remove MyLanbevik and Sharelist                  
                    PortalLinkVisitedItem portalLinkItem = ctrlBreadcrumbPortalLinks.PortalLinks.Where(x => x.Title == TopPopupMenu.FileMenu.Titles.MyLanbevik).FirstOrDefault();
                    if (portalLinkItem != null)
                    {
                        ctrlBreadcrumbPortalLinks.PortalLinks.Remove(portalLinkItem);
                    }
                    portalLinkItem = null;
                    portalLinkItem = ctrlBreadcrumbPortalLinks.PortalLinks.Where(x => x.Title == TopPopupMenu.FileMenu.Titles.Sharelist).FirstOrDefault();
                    if (portalLinkItem != null)
                    {
                        ctrlBreadcrumbPortalLinks.PortalLinks.Remove(portalLinkItem);
                    }

                    RemoveShareListItem();
                                   

                    TreeItem _addforPlaylist = (ctrlTreeView.ItemsSource as ObservableCollection<TreeItem>).Where(x => x.NodeType == TreeItem.Type.AddForPlaylist).FirstOrDefault();
                    if (_addforPlaylist != null)
                    {
                        (ctrlTreeView.ItemsSource as ObservableCollection<TreeItem>).Remove(_addforPlaylist);
                    }                                  
                }
                // The fields are cleared whatever isVisibleMyLanbevik is. With the default
                // arguments, _authId becomes empty and the user name text is blanked.
                _authId = authId;
                _isAuthenticated = isAuthenticated;
                SignInButton.IsEnabled = true;
                SignInButton.Visibility = System.Windows.Visibility.Visible;
                SignInButton.Visibility = System.Windows.Visibility.Visible;
                UserDropDown.Visibility = System.Windows.Visibility.Collapsed;               
                bgUserName.Visibility = System.Windows.Visibility.Collapsed;
                UserName.Text = username;
                Flag.Source = null;
                Flag.Visibility = System.Windows.Visibility.Collapsed;                
            }     
        }

        private void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            SearchforText();
        }

        /// <summary>
        /// Runs a search from the main search box. Blank or whitespace text only raises a
        /// notification and a log entry. Non-blank text does nothing unless _isAuthenticated is
        /// true. The searchOption selection picks the target: the library text filters the media
        /// library, and any other value searches the portal.
        /// </summary>
        private void SearchforText()
        {
            if (string.IsNullOrWhiteSpace(ctrlSearchBox.Text))
            {
                Notification notify = new Notification(ApplicationStrings.EntersearchcriteriaText, 1, ApplicationStrings.OkText, "", System.Windows.Visibility.Visible, System.Windows.Visibility.Collapsed);                
                AddNewNotification(notify);
                this.DoLog(new LogInfo( string.Format(CultureInfo.InvariantCulture, "Searching for Empty Text" , ctrlSearchBox.Text ),  "ButtonSearch_Click"));
            }
            else
            {
                if (_isAuthenticated)
                {
                    this.DoLog(new LogInfo( string.Format(CultureInfo.InvariantCulture, "Searching for {0}" , ctrlSearchBox.Text ),  "ButtonSearch_Click"));
                    if ((string)searchOption.SelectedValue == ApplicationStrings.LibraryText)
                    {
                        if (!_isAuthenticated && InitializationParameters.IsCheckAuthentication)
                        {
                            RedirectToLogin();
                            return;
                        }
                        ApplySearchFilterOnMediaLibrary();
                    }
                    else
                    {

                        LoadSearchURLInPortal();
                        // The home quick link is checked after the call even if loading the page
                        // failed, because LoadSearchURLInPortal logs and swallows its exceptions.
                        HomeQuickLink.IsChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the portal search URL from InitializationParameters.SearchSettings and shows it
        /// in the browser view. The only replacement passed to ToQueryString is the search box text
        /// for the SearchText token.
        /// </summary>
        private void LoadSearchURLInPortal()
        {
            try
            {
                Dictionary<ReplaceableTokens, string> tokenList = new Dictionary<ReplaceableTokens,string>();
                tokenList.Add(ReplaceableTokens.SearchText, ctrlSearchBox.Text);                
                string searchScript = InitializationParameters.SearchSettings.Arguments.ToQueryString(tokenList);
                // A joining & is added unless the script URL already ends with one, and the
                // notification flag is always appended. Example: a script URL ending in ?a=1 and
                // arguments that render as q=abc give ?a=1&q=abc&isnotificationinstalled=false
                // when IsNotificationExists() returns false.
                string modifiedSearchURL = InitializationParameters.SearchSettings.SearchScriptUrl.ToString(CultureInfo.InvariantCulture) + (InitializationParameters.SearchSettings.SearchScriptUrl.ToString(CultureInfo.InvariantCulture).EndsWith("&") ? searchScript : "&" + searchScript) + "&isnotificationinstalled=" + (InitializationParameters.IsNotificationExists() ? "true" : "false" );
                // The inner catch covers only loading and switching, and it logs the URL, not the
                // exception. Errors while building the URL reach the outer catch, which logs the
                // exception.
                try
                {
                    this.DoLog(new LogInfo( string.Format(CultureInfo.InvariantCulture, "Trying to load the search url: {0}", modifiedSearchURL),  "testing", LogInfo.LogType.Debug));
                    LoadPage(modifiedSearchURL);
                    this.DoLog(new LogInfo( string.Format(CultureInfo.InvariantCulture, "Trying to switch to the browser after site search " ),  "testing", LogInfo.LogType.Debug));
                   
                    SwitchTo(_browserTreeItem);
                }
                catch (Exception exc)
                {
                    this.DoLog(new LogInfo( string.Format(CultureInfo.InvariantCulture, "search url {0}" , modifiedSearchURL ),  "ButtonSearch_Click"));

                }
            }
            catch (Exception ex)
            {
                this.DoLog(new LogInfo(ex,  "ButtonSearch_Click", LogInfo.LogType.Error));
            }
        }

        /// <summary>
        /// Applies the same blank-text and authentication checks as SearchforText, but to the home
        /// search box. There is no library option, so a non-blank query from an authenticated user
        /// always goes to the portal.
        /// </summary>
        private void ButtonSearchHome_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ctrlSearchHomeBox.Text))
            {
                Notification notify = new Notification(ApplicationStrings.EntersearchcriteriaText, 1, ApplicationStrings.OkText, "", System.Windows.Visibility.Visible, System.Windows.Visibility.Collapsed);
                AddNewNotification(notify);
                this.DoLog(new LogInfo( string.Format(CultureInfo.InvariantCulture, "Searching for Empty Text" , ctrlSearchBox.Text ),  "ButtonSearchHome_Click"));
            }
            else
            {
                if (_isAuthenticated)
                {
                    ButtonSearchHomeClick();
                }
            }
        }

        /// <summary>
        /// Differs from LoadSearchURLInPortal in three ways: it reads ctrlSearchHomeBox, turns
        /// SearchScriptUrl into text with the default ToString() rather than the invariant culture,
        /// and leaves the home quick link alone. Both catches log under the ButtonSearch_Click
        /// name.
        /// </summary>
        private void ButtonSearchHomeClick()
        {
            try
            {
                Dictionary<ReplaceableTokens, string> tokenList = new Dictionary<ReplaceableTokens, string>();
                tokenList.Add(ReplaceableTokens.SearchText, ctrlSearchHomeBox.Text);
                string searchScript = InitializationParameters.SearchSettings.Arguments.ToQueryString(tokenList);
                string modifiedSearchURL = InitializationParameters.SearchSettings.SearchScriptUrl.ToString() + (InitializationParameters.SearchSettings.SearchScriptUrl.ToString().EndsWith("&") ? searchScript : "&" + searchScript) + "&isnotificationinstalled=" + (InitializationParameters.IsNotificationExists() ? "true" : "false");
                try
                {
                    this.DoLog(new LogInfo( string.Format(CultureInfo.InvariantCulture, "Trying to load the search url: {0}", modifiedSearchURL),  "testing", LogInfo.LogType.Debug));
                    LoadPage(modifiedSearchURL);
                    this.DoLog(new LogInfo( string.Format(CultureInfo.InvariantCulture, "Trying to switch to the browser after site search " ),  "testing", LogInfo.LogType.Debug));
                    SwitchTo(_browserTreeItem);
                }
                catch (Exception exc)
                {
                    this.DoLog(new LogInfo( string.Format(CultureInfo.InvariantCulture, "search url {0}" , modifiedSearchURL ),  "ButtonSearch_Click"));

                }
            }
            catch (Exception ex)
            {
                this.DoLog(new LogInfo(ex,  "ButtonSearch_Click", LogInfo.LogType.Error));
            }
        }

    }
 
}
