/*
 * Wires the main page to its services, player and controls, and fills the navigation tree, menus
 * and side lists from files in the library folder. MainPage_Loaded calls Init. Each service is
 * built with the library root path, and its completion and log events go to page handlers. So the
 * results of command parsing, playlist loading, downloads and sign-in all come back through those
 * handlers. Saved links and bookmarked radios are read from files inside the root folder and bound
 * both to list controls and to child nodes of the tree. Flags in isolated storage decide whether
 * empty playlists are cleaned up once and whether the user guide is offered.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using Zaldalin.Solsavan.Logger;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Microsoft.SilverlightMediaFramework.Utilities.Extensions;
using Zaldalin.Solsavan.CustomTreeView;
using Zaldalin.Solsavan.DownloadManager;
using Zaldalin.Solsavan.ListBoxWithDropDown;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Lanbevik.Playerapp.Infrastructure;
using SL4PopupMenu;
using Zaldalin.Solsavan.media.BasePlayer;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using System.Windows.Threading;
using Zaldalin.Solsavan.RecentVisitedRadio;
using Zaldalin.Solsavan.Baseplayer.Host;
using System.Globalization;
using Microsoft.SilverlightMediaFramework.Plugins;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;
using Zaldalin.Solsavan.baseplayer.infrastructure;
using Zaldalin.Solsavan.baseplayer.infrastructure.eventargs;
using Zaldalin.Solsavan.Resource.LanguageResources;
using Zaldalin.Solsavan.baseplayer.infrastructure.utilities.isostore;
using System.Linq.Expressions;


namespace Zaldalin.Lanbevik.Playerapp.Host
{
    public partial class MainPage : UserControl, ILogReporter
    {
        /// <summary>
        /// Whether the user guide is offered at start; cleared when "don't show again" is chosen.
        /// </summary>
        private bool ShowUserGuidePopup { get; set; } = true;

        /// <summary>
        /// Startup for the main window. It runs in a fixed order: the library folder and playlist
        /// file first, then services, player, grid, tree, browser, menus, downloader, search and
        /// links, and last the session check, timers and the playlist load. If the folder or the
        /// playlist file cannot be created, it shows an error and returns before any service is
        /// created or wired. So after such a failure none of the handlers below are attached.
        /// </summary>
        void Init()
        {
            // Prefixes are registered before any service or player is created, so web requests
            // made from here on use the HTTP stack chosen for their prefix.
            WebRequestRegisterPrefix();
            // The message timer gets its interval and tick handler here but is not started. Once
            // something starts it, it hides a message notification every 3 seconds.
            _messageTimer.Interval = TimeSpan.FromSeconds(3);
            _messageTimer.Tick += new EventHandler(HideMessageNotification);

            // These page-level handlers are attached before the folder and playlist-file steps, so
            // they stay in place even when Init returns early on one of those errors. MouseMove,
            // MouseEnter and MouseLeave drive the dragging of items out of the portal page.
            SizeChanged += new System.Windows.SizeChangedEventHandler(MainPage_SizeChanged);
            MouseMove += new MouseEventHandler(MainPage_MouseMove);
            MouseEnter += new MouseEventHandler(MainPage_MouseEnter);
            MouseLeave += new MouseEventHandler(MainPage_MouseLeave);

            // The cursor flag is true only on macOS, the same platform on which the page skips the
            // single-instance check and the command timer.
            if (System.Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                SetResizeCursors(true);
            }
            else
            {
                SetResizeCursors(false); 
            }
           
            // The twelve placeholders, 0 to 11, pair in order with the twelve values after the
            // format string. The entry only records the startup settings; nothing reads these
            // strings back from the log.
            DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "Host: {0}, DownloadImage: {1}, LocalRootFolder: {2}, NoConnectionHTML: {3}, SignInScript: {4}, SignOutScript: {5}, SignUpScript: {6}, AuthenticationScript: {7}, LandingPage: {8}, ChunkSize: {9}, RetriesPerFile: {10}, SimultaneousDownloads: {11}"
                                , "http://portal.example", InitializationParameters.DownloadImageUrl
                                , InitializationParameters.MLRootFolderPath, "http://portal.example/customer/app/v3/no_connection.html"
                                , "https://portal.example/SignInUserAction.do?ver=VS.2013.08.07.002&action=processSignIn" + InitializationParameters.Source + InitializationParameters.MachineId, "http://portal.example/logoutUserAction.do?ver=VS.2013.08.07.002&action=logout"
                                , "https://portal.example/SignUpUserAction.do?ver=VS.2013.08.07.002&action=processSignUp" + InitializationParameters.Source + InitializationParameters.MachineId, "http://cert.example/auth1/auth.php"
                                , "http://portal.example?ver=VS.2013.08.07.002", InitializationParameters.DownloaderSetings.ChunkSize
                                , InitializationParameters.DownloaderSetings.RetriesPerFile, InitializationParameters.DownloaderSetings.SimultaneousDownloadsCount)
                                , "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Message, ""));

            // Creating root folder
            try
            {
                // The root folder has to exist before anything else runs. Every service created
                // below is built with this path, and the links and bookmarks files are read from
                // inside it. If creation fails, the user sees the library folder error and startup
                // stops here.
                if (!(System.IO.Directory.Exists(InitializationParameters.MLRootFolderPath)))
                    System.IO.Directory.CreateDirectory(InitializationParameters.MLRootFolderPath);
            }
            catch (Exception ex)
            {
                // Two entries are written under the same source name: first the folder path as a
                // message, then the exception as an error.
                DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "Folder path: {0}"
                                        , InitializationParameters.MLRootFolderPath), "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Message, ""));
                DoLog(new LogInfo(ex, "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Error, "Can't create folder."));
                ShowError(ApplicationStrings.LanbevikMediaLibraryFolderErrorText, false);
                return;
            }

            // Creating playlist file
            try
            {
                // CreateText returns an open writer, and Close releases it straight away so the
                // empty file is not held open. The tree and playlist grid use this path as the
                // media library file. A failure stops startup the same way the folder step does,
                // with its own message.
                if (!(System.IO.File.Exists(InitializationParameters.SystemPlaylistPath)))
                    System.IO.File.CreateText(InitializationParameters.SystemPlaylistPath).Close();
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "File path: {0}"
                                        , InitializationParameters.SystemPlaylistPath), "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Message, ""));
                DoLog(new LogInfo(ex, "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Error, "Can't create playlist file."));
                ShowError(ApplicationStrings.LanbevikMediaLibraryErrorText, false);
                return;
            }


            DoLog(new LogInfo("Initializing logs console...", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Start, ""));
            // The scroll viewer and the log control share one key-up handler, so a key released
            // over either one is handled the same way.
            LogScrollViewer.KeyUp += new KeyEventHandler(LogHolder_KeyUp);
            ctrlLog.KeyUp += new KeyEventHandler(LogHolder_KeyUp);
            DoLog(new LogInfo("Logs console initialized.", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Start, ""));

            DoLog(new LogInfo("Initializing services...", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Start, ""));

            // The command timer tick calls Parse on this instance, so the events attached below
            // are where the results of file commands come back. If Init returns before this line,
            // the field is never set.
            _cmdParsingService = new CommandParsingService(InitializationParameters.MLRootFolderPath);

            // Subscribe to CommandParsingService events.
            _cmdParsingService.SignInRequired += new EventHandler(_cmdParsingService_SignInRequired);
            // Each command kind has its own completion event. Play, queue, download, radio and
            // sharelist results carry typed event data. Back, forward, browser refresh, player
            // search and the data form events carry none.
            _cmdParsingService.ParsePlayCommandCompleted += new EventHandler<ParsePlayCommandCompletedEventArgs>(_cmdParsingService_PlayCommandParseCompleted);
            _cmdParsingService.ParseQueueCommandCompleted += new EventHandler<ParseQueueCommandCompletedEventArgs>(_cmdParsingService_QueueCommandParseCompleted);
            _cmdParsingService.ParsePlayAllCommandStarted += new EventHandler(_cmdParsingService_ParsePlayAllCommandStarted);
            _cmdParsingService.ParsePlayAllCommandCompleted += new EventHandler<ParsePlayAllCommandCompletedEventArgs>(_cmdParsingService_PlayAllCommandParseCompleted);
            _cmdParsingService.ParseRadioPlayAllCommandCompleted += new EventHandler<ParseRadioPlayAllCommandCompletedEventArgs>(_cmdParsingService_RadioPlayAllCommandParseCompleted);
            _cmdParsingService.ParseQueueAllCommandCompleted += new EventHandler<ParseQueueAllCommandCompletedEventArgs>(_cmdParsingService_QueueAllCommandParseCompleted);
            _cmdParsingService.ParseDownloadCommandCompleted += new EventHandler<ParseDownloadCommandCompletedEventArgs>(_cmdParsingService_DownloadCommandParseCompleted);
            _cmdParsingService.ParseDownloadPlaylistCommandCompleted += new EventHandler<ParseDownloadPlaylistCommandCompletedEventArgs>(_cmdParsingService_DownloadPlaylistCommandCompleted);
            _cmdParsingService.ParseBrokenSessionCommandCompleted += new EventHandler<ParseBrokenSessionCommandCompletedEventArgs>(_cmdParsingService_ParseBrokenSessionCommandCompleted);
            _cmdParsingService.ParseAdRefreshCommandCompleted += new EventHandler<ParseAdRefreshCommandCompletedEventArgs>(_cmdParsingService_ParseAdRefreshCommandCompleted);
            _cmdParsingService.ParseBrowserRefreshCommandCompleted += new EventHandler(_cmdParsingService_ParseBrowserRefreshCommandCompleted);
            // ShowTrialMessage is attached directly as a handler. TrialPeriodResultFound carries
            // the trial result found while parsing a command.
            _cmdParsingService.ShowTrialMessage += new EventHandler(ShowTrialMessage);
            _cmdParsingService.TrialPeriodResultFound += new EventHandler<TrialPeriodResultFoundEventArgs>(_cmdParsingService_TrialPeriodResultFound);
            _cmdParsingService.ParseLinkVisitedCommandCompleted += new EventHandler<ParseLinkVisitedCommandCompletedEventArgs>(_cmdParsingService_ParseLinkVistedCommandCompleted);
            _cmdParsingService.ParseSiteMapInfoCommandCompleted += new EventHandler<ParseSiteMapInfoCommandCompletedEventArgs>(_cmdParsingService_ParseSiteMapInfoCommandCompleted);
            _cmdParsingService.ParseBackCommandCompleted += new EventHandler(_cmdParsingService_ParseBackCommandCompleted);
            _cmdParsingService.ParsePlayerSearchCommandCompleted += new EventHandler(_cmdParsingService_ParsePlayerSearchCommandCompleted);
            _cmdParsingService.ParseForwardCommandCompleted += new EventHandler(_cmdParsingService_ParseForwardCommandCompleted);
            // Image failures on imgArtistImage and Flag are handled here alongside the service
            // wiring. The requests service, created where its field is declared, gets its get and
            // post completion handlers at this point.
            imgArtistImage.ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(imgArtistImage_ImageFailed);
            Flag.ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(Flag_ImageFailed);
            _requestsService.GetResponseCompleted += new EventHandler<PostGetRequestCompletedEventArgs>(_requestsService_GetResponseCompleted);
            _requestsService.PostResponseCompleted += new EventHandler<PostGetRequestCompletedEventArgs>(_requestsService_PostResponseCompleted);
            _cmdParsingService.ParseRadioCommandCompleted += new EventHandler<ParseRadioCommandCompletedEventArgs>(_cmdParsingService_ParseRadioCommandCompleted);
            _cmdParsingService.ParseSignupCommandCompleted += new EventHandler<ParseSignupCommandCompletedEventArgs>(_cmdParsingService_ParseSignupCommandCompleted);
            _cmdParsingService.ParseSigninCommandCompleted += new EventHandler<ParseSigninCommandCompletedEventArgs>(_cmdParsingService_ParseSigninCommandCompleted);
            // Log events from this service, and from every service and control below, go to the
            // same _OnLogReady handler the page attaches to itself on load. So all logging flows
            // through one handler.
            _cmdParsingService.OnLogReady += new EventHandler<LoggerEventArgs>(_OnLogReady);
            _cmdParsingService.ParseDataFormSubmittedCommandCompleted += new EventHandler(_cmdParsingService_ParseDataFormSubmittedCommandCompleted);
            _cmdParsingService.ParseDataFormCanceledCommandCompleted += new EventHandler(_cmdParsingService_ParseDataFormCanceledCommandCompleted);
            _cmdParsingService.ParseAddSharelistCommandCompleted += new System.EventHandler<ParseAddSharelistCommandCompletedEventArgs>(_cmdParsingService_ParseAddSharelistCommandCompleted);
            _cmdParsingService.ParseDeleteSharelistCommandCompleted += new System.EventHandler<ParseUpdateDeleteSharelistCommandCompletedEventArgs>(_cmdParsingService_ParseDeleteSharelistCommandCompleted);
            _cmdParsingService.ParseUpdateSharelistCommandCompleted += new System.EventHandler<ParseUpdateDeleteSharelistCommandCompletedEventArgs>(_cmdParsingService_ParseUpdateSharelistCommandCompleted);
            _cmdParsingService.ParseRenameSharelistCommandCompleted += new EventHandler<ParseRenameSharelistCommandCompletedEventArgs>(_cmdParsingService_ParseRenameSharelistCommandCompleted);
            // OnOpenUrl lets a parsed command ask the page to open an address.
            _cmdParsingService.OnOpenUrl += new EventHandler<OpenUrlEventArgs>(_cmdParsingService_OnOpenUrl);


            // LinksVisited service
            _linkVisitedService = new LinkVisitedService(InitializationParameters.MLRootFolderPath);
            // Created before the links and bookmarks are read further down, both of which go
            // through this service.
            _linkVisitedService.OnLogReady += new EventHandler<LoggerEventArgs>(_OnLogReady);

            // Playlist service
            _playlistService = PlaylistService.Instance;

            // Subscribe to PlaylistService events.
            _playlistService.RenamePlaylistCompleted += new EventHandler<RenamePlaylistCompletedEventArgs>(_playlistService_RenamePlaylistCompleted);
            _playlistService.AddPlaylistItemsCompleted += new EventHandler<AddPlaylistItemsCompletedEventArgs>(_playlistService_AddPlaylistItemsCompleted);
            _playlistService.DeletePlaylistCompleted += new EventHandler<BaseEventArgs>(_playlistService_DeletePlaylistCompleted);
            _playlistService.CreatePlaylistCompleted += new EventHandler<CreatePlaylistEventArgs>(_playlistService_CreatePlaylistCompleted);
            // PlaylistsLoadingCompleted receives the result of the LoadPlaylistsAsync call made as
            // the last step of Init.
            _playlistService.PlaylistsLoadingCompleted += new EventHandler<LoadPlaylistsCompletedEventArgs>(_playlistService_PlaylistsLoadingCompleted);
            _playlistService.DeletePlaylistItemsCompleted += new EventHandler<DeletePlaylistItemsCompleted>(_playlistService_DeletePlaylistItemsCompleted);
            _playlistService.AddToMediaCompleted += new EventHandler<EventArgs>(_playlistService_AddToMediaCompleted);
            _playlistService.GetMediaLibrarySuggestionsAsyncCompleted += new EventHandler<GetMediaLibrarySuggestionsCompleted>(_playlistService_GetMediaLibrarySuggestionsAsyncCompleted);
            _playlistService.RenewingPlaylist += new EventHandler<EventArgs>(_playlistService_RenewingPlaylist);
            _playlistService.OnLogReady += new EventHandler<LoggerEventArgs>(_OnLogReady);

            // PersistedDownloadsService
            _persistedDownloadsService = new PersistedDownloadsService(InitializationParameters.MLRootFolderPath);
            _persistedDownloadsService.GetPersistedDownloadsCompleted += new EventHandler<GetPersistedDownloadsCompletedEventArgs>(_persistedDownloadsService_GetPersistedDownloadsCompleted);
            _persistedDownloadsService.OnLogReady += new EventHandler<LoggerEventArgs>(_OnLogReady);

            // PersistedSilentDownloadsService
            _PersistedSilentDownloadsService = new PersistedSilentDownloadsService(InitializationParameters.MLRootFolderPath);
            _PersistedSilentDownloadsService.GetPersistedDownloadsCompleted += new EventHandler<GetPersistedDownloadsCompletedEventArgs>(_persistedDownloadsService_GetPersistedSilentDownloadsCompleted);
            _PersistedSilentDownloadsService.OnLogReady += new EventHandler<LoggerEventArgs>(_OnLogReady);

            // AuthenticationService
            _authService = new AuthenticationService(new Uri("https://portal.example/SignInUserAction.do?ver=VS.2013.08.07.002&action=processSignIn" + InitializationParameters.Source + InitializationParameters.MachineId));
            _authService.SignInRequestCompleted += new EventHandler<SignInRequestCompletedEventArgs>(_authService_SignInRequestCompleted);
            _authService.SignOutRequestCompleted += new EventHandler<SignOutRequestCompletedEventArgs>(_authService_SignOutRequestCompleted);
            _authService.OnLogReady += new EventHandler<LoggerEventArgs>(_OnLogReady);


            // SuggestionsService
            _suggestionsService = new SuggestionsService(TimeSpan.FromSeconds(1.0));
            _suggestionsService.GetSuggestionsFromServerCompleted += new EventHandler<GetSuggestionsFromServerCompletedEventArgs>(_suggestionsService_GetSuggestionsFromServerCompleted);
            _suggestionsService.OnLogReady += new EventHandler<LoggerEventArgs>(_OnLogReady);

            // The only service here built without the root path. It reports the dynamic tree and
            // the items of its playlists through the two events below.
            _dynamicPlaylistService = new DynamicPlaylistService();
            _dynamicPlaylistService.GetDynamicTreeCompleted += new EventHandler<GetDynamicTreeCompletedEventArgs>(_DynamicPlaylistService_GetDynamicTreeCompleted);
            _dynamicPlaylistService.LoadPlaylistItemsCompleted += new EventHandler<LoadDynamicTreePlaylistItemsCompletedEventArgs>(_DynamicPlaylistService_LoadPlaylistItemsCompleted);
            _dynamicPlaylistService.OnLogReady += new EventHandler<LoggerEventArgs>(_OnLogReady);

            DoLog(new LogInfo("Services initialized.", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Start, ""));

            DoLog(new LogInfo("Initializing player...", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Start, ""));
            // Force to apply template to all controls to get internal elements
            ctrlPlayer.ApplyTemplate();

            // Settings and authentication are assigned before InitPlayer, which is called further
            // down with them already in place.
            ctrlPlayer.Player.SLPlayer_PlayerSettings = new Zaldalin.Solsavan.media.BasePlayer.PlayerSettings
            {
                AutoLoad = false,
                AutoPlay = true,
                HidePlaylistWhenInactive = false,
                HidePlaylistOnPlaylistItemChanged = false,
                ContinuousPlay = true
            };

            // Setup AuthenticationSettings for SMFPlayer.
              ctrlPlayer.Player.SLPlayer_AuthenticationSettings = new Zaldalin.Solsavan.media.LicenseAcquirer.AuthenticationSettings
              {
                  IsNonsilentAuthEnabled = false,
                  IsSilentAuthEnabled = true,
                  Url = new Uri("http://cert.example/auth1/auth.php?appid=YOUR_APP_ID" + InitializationParameters.MachineId)
              };

            // Player log events join the same _OnLogReady path as the services.
            ctrlPlayer.OnLogReady += new EventHandler<LoggerEventArgs>(_OnLogReady);

            // License and media failures each carry the exception that was raised. The license
            // settings above allow only silent authentication, against an address ending in the
            // machine id.
            ctrlPlayer.Player.LicenseAcquisitionFailed += new EventHandler<CustomEventArgs<Exception>>(Player_LicenseAcquisitionFailed);
            ctrlPlayer.Player.MediaFailed += new EventHandler<Microsoft.SilverlightMediaFramework.Core.CustomEventArgs<Exception>>(Player_MediaFailed);
            ctrlPlayer.Player.PlaylistItemChanged += new EventHandler<Microsoft.SilverlightMediaFramework.Core.CustomEventArgs<Microsoft.SilverlightMediaFramework.Core.Media.PlaylistItem>>(Player_PlaylistItemChanged);

            // Album and artist clicks in the player go to the same handlers as the playlist grid's
            // album and artist clicks.
            ctrlPlayer.Player.OnAlbumUrlClick += new EventHandler<CustomEventArgs<string>>(Player_OnAlbumUrlClick);
            ctrlPlayer.Player.OnArtistUrlClick += new EventHandler<CustomEventArgs<string>>(Player_OnArtistUrlClick);
            ctrlPlayer.Player.ChaptersChanged += new EventHandler(Player_ChaptersChanged);
            ctrlPlayer.Player.OnPlayButtonClicked += new EventHandler(Player_OnPlayButtonClicked);
            ctrlPlayer.Player.BeforeMediaAboutToEnd += new EventHandler(Player_BeforeMediaAboutToEnd);
            ctrlPlayer.Player.GoToNextAfterMediaFailed += new EventHandler(Player_GoToNextAfterMediaFailed);

            // PlayStateChanged passes the new media plugin state to the page.
            ctrlPlayer.Player.PlayStateChanged += new EventHandler<Microsoft.SilverlightMediaFramework.Core.CustomEventArgs<MediaPluginState>>(Player_PlayStateChanged);

            ctrlPlayer.Player.OnSongClick += new EventHandler<CustomEventArgs<string>>(ctrlPlayer_SongClick);

            // Initialize player.
            ctrlPlayer.Player.InitPlayer(null);

            // This handler is attached after InitPlayer, unlike the handlers above.
            ctrlPlayer.Player.OnDownloadProgress += new Action<IMediaPlugin, double>(Player_OnDownloadProgressChanged);

            DoLog(new LogInfo("Player initialized.", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Start, ""));


            // The collection returned for LinksVisited.xml replaces the empty one from the field
            // initializer. Only the returned collection is bound to the controls below.
            linksVisited = _linkVisitedService.GetAllLinksVisited(InitializationParameters.MLRootFolderPath + "\\LinksVisited.xml");
            foreach (LinkVisited linkVisited in linksVisited)
            {
                if (linkVisited.Title.Length > 25)
                {
                    // Titles longer than 25 characters keep their first 23 characters, and
                    // PadRight then adds two dots to make 25. For example, a 30-character title
                    // becomes 23 characters plus "..", 25 in all. A title of exactly 25 characters
                    // or fewer is shown as it is. A null Title would throw here.
                    linkVisited.PartialTitle = linkVisited.Title.Substring(0, 23).PadRight(25, '.');
                }
                else
                {
                    linkVisited.PartialTitle = linkVisited.Title;
                }
                
            }

          // The same linksVisited collection is given to both controls. A change to it therefore
          // shows up in both lists.
          ctrlListBox.LinkItemsSource = linksVisited;

          ctrlLinksVisited.ItemsSource = linksVisited;
          // Run this after the lists are bound, so the section's visibility matches the links just
          // loaded.
          ShowHideRecentVisitedSection(linksVisited);

          // A click in the recent-links list goes to the album URL handler. The playlist grid's
          // album clicks further down use the same handler.
          ctrlListBox.ListBoxClick += new EventHandler<CustomEventArgs<string>>(Player_OnAlbumUrlClick);

          // Add items to PortalLinks menu
          portalLinks.Add(new PortalLinkVisitedItem(TopPopupMenu.FileMenu.Titles.Search, "http://portal.example?ver=VS.2013.08.07.002", "Icons/PortalLinks/search_light.png", "Icons/PortalLinks/search_dark.png", InitializationParameters.LinkType.Search, false));
          portalLinks.Add(new PortalLinkVisitedItem(TopPopupMenu.FileMenu.Titles.AllAvailableMusic, "http://portal.example/allAvailable.do?ver=VS.2013.08.07.002&action=getAvailableMusic", "Icons/PortalLinks/all_available_light.png", "Icons/PortalLinks/all_available_dark.png", InitializationParameters.LinkType.AllAvailableMusic, false));
          portalLinks.Add(new PortalLinkVisitedItem(TopPopupMenu.FileMenu.Titles.WhatNew, "http://portal.example/loginUserAction.do?ver=VS.2013.08.07.002&action=whatsNewPage", "Icons/PortalLinks/whats_new_light.png", "Icons/PortalLinks/whats_new_dark.png", InitializationParameters.LinkType.WhatsNew, false));
          portalLinks.Add(new PortalLinkVisitedItem(TopPopupMenu.FileMenu.Titles.Charts, "http://portal.example/chartAction.do?ver=VS.2013.08.07.002&action=chart", "Icons/PortalLinks/charts_light.png", "Icons/PortalLinks/charts_dark.png", InitializationParameters.LinkType.Chart, false));
          portalLinks.Add(new PortalLinkVisitedItem(TopPopupMenu.FileMenu.Titles.Support, "http://portal.example/faq.jsp", "Icons/PortalLinks/support_light.png", "Icons/PortalLinks/support_dark.png", InitializationParameters.LinkType.Support, false));
  

          // Bind PortalLinks from breadcrumb menu
          ctrlBreadcrumbPortalLinks.PortalLinks = portalLinks;

          // Subscribe to PortalLinks from breadcrumb menu
          ctrlBreadcrumbPortalLinks.PortalLinksPopupShowing += new EventHandler<CustomEventArgs<bool>>(ctrlBreadcrumbPortalLinks_PortalLinksPopupShowing);
          // The showing event carries a bool, and the click event carries the chosen portal link
          // item.
          ctrlBreadcrumbPortalLinks.PortalLinkClicked += new EventHandler<CustomEventArgs<PortalLinkVisitedItem>>(ctrlBreadcrumbPortalLinks_PortalLinkClicked);

          // Recently played radios
          ctrlRadioVisited.HeaderName = ApplicationStrings.RecentlyplayedradiosText;
          // The header and the 125 height limit are set before UpdateRecentlyPlayedRadios fills
          // the list.
          ctrlRadioVisited.ControlMaxHeight = 125;
          // Update recently played radios list
          UpdateRecentlyPlayedRadios();
          ctrlRadioVisited.ListBoxClick += new EventHandler<CustomEventArgs<string>>(RadioVisited_Click);

          // Recently played radios image list box
          ctrlRadioRecentlyVisitedImageListBox.HeaderName = ApplicationStrings.RecentlyPlayedRadiosTextCaps;
          // The image list of recently played radios gets its header, click handler and empty-list
          // message. No item source is bound to it in Init.
          ctrlRadioRecentlyVisitedImageListBox.ListBoxClick += new EventHandler<CustomEventArgs<string>>(RadioRecentlyVisitedImageListBox_Click);
          ctrlRadioRecentlyVisitedImageListBox.NoDatamessage = ApplicationStrings.NorecentlyplayedradioText;

          // Featured radios
          ctrlFeaturedRadio.HeaderName = ApplicationStrings.FeaturedRadiosText;
          // Featured radios, too, get only a header, a click handler and an empty-list message
          // here.
          ctrlFeaturedRadio.ListBoxClick += new EventHandler<CustomEventArgs<string>>(FeaturedRadio_Click);
          ctrlFeaturedRadio.NoDatamessage = ApplicationStrings.NofeaturedradioText;

          // Lanbevik recommended  radios
          ctrlRadioSuggested.HeaderName = ApplicationStrings.QtraxrecommendedradiosText;
          ctrlRadioSuggested.ControlMaxHeight = 125;
          // The suggested list is bound to a new empty collection that no field holds. It can be
          // reached later only through the control's LinkItemsSource.
          ObservableCollection<RadioVisited> favoritesRadios = new ObservableCollection<RadioVisited>();
          ctrlRadioSuggested.LinkItemsSource = favoritesRadios;
          ctrlRadioSuggested.ListBoxClick += new EventHandler<CustomEventArgs<string>>(RadioSuggested_Click);

          hlbArtistBiographyUrl.Click += new RoutedEventHandler(hlbArtistBiographyUrl_Click);

          listBoxAlbumsinRadioList.AlbumSelectionChanged += new EventHandler<CustomEventArgs<PlaylistItem>>(listBoxAlbumsinRadioList_AlbumSelectionChanged);
       
          DoLog(new LogInfo("Initializing playlist grid...", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Start, ""));
          //Init playlist grid
          ctrlDataGridPlaylist.Init(InitializationParameters.MLRootFolderPath);
          // Album and artist clicks in the grid share their handlers with the player and the
          // recent-links list.
          ctrlDataGridPlaylist.DataGridAlbumClick += new EventHandler<CustomEventArgs<string>>(Player_OnAlbumUrlClick);
          ctrlDataGridPlaylist.DataGridArtistClick += new EventHandler<CustomEventArgs<string>>(Player_OnArtistUrlClick);
          ctrlDataGridPlaylist.DataGridDeleteClick += new EventHandler<CustomEventArgs<string>>(ctrlDataGridPlaylist_DataGridDeleteClick);
          ctrlDataGridPlaylist.DataGridCreateRadioClick += new EventHandler<CustomEventArgs<string>>(ctrlDataGridPlaylist_DataGridCreateRadioClick);
          ctrlDataGridPlaylist.DataGridHeaderSetting += new EventHandler<CustomEventArgs<List<string>>>(ctrlDataGridPlaylist_DataGridHeaderSetting);
          ctrlDataGridPlaylist.ItemDoubleClicked += new EventHandler<CustomEventArgs<PlaylistItem>>(ctrlDataGridPlaylist_ItemDoubleClicked);
          ctrlDataGridPlaylist.LoadPlaylistItemsCompleted += new EventHandler<Zaldalin.Solsavan.DataGridPlayList.Objects.LoadPlaylistItemsCompleted>(ctrlDataGridPlaylist_LoadingPlaylistItemsCompleted);
          ctrlDataGridPlaylist.ItemDroppedOnTarget += new EventHandler<CustomEventArgs<List<PlaylistItem>>>(ctrlDataGridPlaylist_ItemDroppedOnTarget);
          ctrlDataGridPlaylist.OnLogReady += new EventHandler<LoggerEventArgs>(_OnLogReady);
          ctrlDataGridPlaylist.DeleteClicked += new EventHandler(ctrlDataGridPlaylist_DeleteClicked);
          ctrlDataGridPlaylist.ItemsReordered +=new EventHandler(ctrlDataGridPlaylist_ItemsReordered);
          // Both drop events carry the list of dragged playlist items.
          ctrlDataGridPlaylist.ItemDroppedStarted += new EventHandler<CustomEventArgs<List<PlaylistItem>>>(ctrlDataGridPlaylist_ItemDroppedStarted);
          ctrlDataGridPlaylist.PropertyChanged +=new System.ComponentModel.PropertyChangedEventHandler(ctrlDataGridPlaylist_PropertyChanged);
           DoLog(new LogInfo("Playlist grid initialized.", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Start, ""));

          DoLog(new LogInfo("Initializing tree...", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Start, ""));


          
            // Tree initialization
          ctrlTreeView.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(ctrlTreeView_SelectedItemChanged);
            ctrlTreeView.ContainerMouseEnterEventHandler +=
                new MouseEventHandler(ctrlTreeView_ContainerMouseEnterEventHandler);
           ctrlTreeView.ContainerMouseLeaveEventHandler +=
               new MouseEventHandler(ctrlTreeView_ContainerMouseLeaveEventHandler);
           ctrlTreeView.ContainerMouseLeftButtonUpEventHandler +=
               new MouseButtonEventHandler(ctrlTreeView_ContainerMouseLeftButtonUpEventHandler);
           ctrlTreeView.ContainerExpanded +=
               new RoutedEventHandler(ctrlTreeView_ContainerExpanded);

            // These are the top-level nodes of the tree. The order in which they are added is the
            // order they are displayed.
            ObservableCollection<TreeItem> rootNodes = new ObservableCollection<TreeItem>();

            

            //generate rootNodes: 
            _browserTreeItem = new TreeItem
            {
                NodeType = TreeItem.Type.Browser
                ,
                XamlIcon = (DataTemplate)_iconsTree.Resources["SiteIcon"]
                ,
                Title = TreeNodes.LanbeVikPortal
                ,
                AllowDrop = false
                ,
                HelpTextVisibility = Visibility.Visible
                ,
                HelpText = TreeNodes.LanbeVikPortalHelpText
                ,
                NodeName = TreeNodes.LanbeVikPortal
                ,
                IsExpanded = true
            };
            rootNodes.Add(_browserTreeItem);

            // Radio is the only top-level node with IsShowSeparator set. It starts expanded, and
            // bookmarked radios are added under it later in Init.
            _radioTreeItem = new TreeItem
            {
                NodeType = TreeItem.Type.Radio
                ,
                XamlIcon = (DataTemplate)_iconsTree.Resources["RadioIconNormal"]
                ,
                Title = TreeNodes.LanbeVikRadio
                ,
                AllowDrop = false
                ,
                HelpTextVisibility = Visibility.Visible
                ,
                HelpText = TreeNodes.LanbeVikRadioHelpText
                ,
                NodeName = TreeNodes.LanbeVikRadio
                ,
                IsDeleteAllowed = true
                ,
                IsExpanded = true
                , 
                IsShowSeparator = true
            };
            rootNodes.Add(_radioTreeItem);

           

            // Streaming is not expanded, and Init adds no children to it.
            _streamingTreeItem = new TreeItem
            {
                NodeType = TreeItem.Type.Streaming
                ,
                XamlIcon = (DataTemplate)_iconsTree.Resources["StreamingIconNormal"]
                ,
                Title = TreeNodes.LanbeVikStreaming
                ,
                AllowDrop = false
                ,
                HelpTextVisibility = Visibility.Visible
                ,
                HelpText = TreeNodes.LanbeVikStreamingHelpText
                ,
                NodeName = TreeNodes.LanbeVikStreaming
                ,
                IsDeleteAllowed = true
            };
            rootNodes.Add(_streamingTreeItem);

            // The media library, playlists and sharelists nodes all point FilePath at the same
            // system playlist file created earlier.
            _mediaLibraryTreeItem = new TreeItem
            {
                NodeType = TreeItem.Type.MediaLibrary
                ,
                XamlIcon = (DataTemplate)_iconsTree.Resources["MediaLibraryIcon"]
                ,
                Title = TreeNodes.LanbeVikMediaLibrary
                ,
                FilePath = InitializationParameters.SystemPlaylistPath
                ,
                AllowDrop = false
                ,
                HelpTextVisibility = Visibility.Visible
                ,
                HelpText = TreeNodes.LanbeVikMediaLibraryHelpText
                ,
                NodeName = TreeNodes.LanbeVikMediaLibrary
                ,
                IsDeleteAllowed = true
            };
            rootNodes.Add(_mediaLibraryTreeItem);

            // Downloads has no FilePath and leaves IsDeleteAllowed unset.
            _downloadsTreeItem = new TreeItem
            {
                NodeType = TreeItem.Type.Downloads
                ,
                XamlIcon = (DataTemplate)_iconsTree.Resources["DownloadIcon"]
                ,
                Title = TreeNodes.LanbeVikDownloads
                ,
                AllowDrop = false
                ,
                HelpTextVisibility = Visibility.Visible
                ,
                HelpText = TreeNodes.LanbeVikDownloadsHelpText
                ,
                NodeName = TreeNodes.LanbeVikDownloads
            };
            rootNodes.Add(_downloadsTreeItem);

            // Playlists starts expanded and shares the system playlist file path with the media
            // library node.
            _playlistTreeItem = new TreeItem
            {
                NodeType = TreeItem.Type.Playlists
                ,
                XamlIcon = (DataTemplate)_iconsTree.Resources["PlayListIcon"]
                ,
                Title = TreeNodes.LanbeVikPlaylists
                ,
                FilePath = InitializationParameters.SystemPlaylistPath
                ,
                AllowDrop = false
                ,
                HelpTextVisibility = Visibility.Visible
                ,
                HelpText = TreeNodes.LanbeVikPlaylistsHelpText
                ,
                NodeName = TreeNodes.LanbeVikPlaylists
                ,
                IsExpanded = true
            };
            rootNodes.Add(_playlistTreeItem);

            // Sharelists uses its own title as its help text rather than a separate help string.
            _sharelistTreeItem = new TreeItem
            {
                NodeType = TreeItem.Type.ShareLists
                ,                
                XamlIcon = (DataTemplate)_iconsTree.Resources["SharelistIcon"]
                ,
                Title = TreeNodes.LanbeVikSharelists
                ,
                FilePath = InitializationParameters.SystemPlaylistPath
                ,
                AllowDrop = false
                ,
                HelpTextVisibility = Visibility.Visible
                ,
                HelpText = TreeNodes.LanbeVikSharelists
                ,
                NodeName = TreeNodes.LanbeVikSharelists
                
            };
            rootNodes.Add(_sharelistTreeItem);

            // The tree is bound only after every top-level node has been added. Child nodes are
            // added later to _browserTreeItem and _radioTreeItem, after this binding.
            ctrlTreeView.ItemsSource = rootNodes;

            // The empty handler attaches to right-button-up and does nothing in it.
            ctrlTreeView.ContainerMouseRightButtonUpEventHandler += new MouseButtonEventHandler((s, e) =>
          {
          });

            DoLog(new LogInfo("Tree initialized.", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Start, ""));
            
            DoLog(new LogInfo("Initializing main web browser...", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Start, ""));
            // Main web browser
            ctrlWebBrowser.ScriptNotify += new EventHandler<System.Windows.Controls.NotifyEventArgs>(ctrlWebBrowser_ScriptNotify);
            ctrlWebBrowser.LoadCompleted += new System.Windows.Navigation.LoadCompletedEventHandler(ctrlWebBrowser_LoadCompleted);
            DoLog(new LogInfo("Main web browser initialized.", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Start, ""));
            
            // File menu for Lanbevik
            DoLog(new LogInfo("Initializing file menu...", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Start, ""));
            // A single item variable is reused. Each menu entry needs a new PopupMenuItem, because
            // one element cannot be added to more than one menu.
            PopupMenuItem item = new PopupMenuItem();

            item.Header = TopPopupMenu.FileMenu.Titles.Search;
            // Each AddItem passes false, the new item and its click handler. The exit handler is
            // shared with the playlist File menu further down.
            ctrl_Lanbevik_PopUpMenu.AddItem(false, item, Lanbevik_TopMenu_SearchClicked);
            item = new PopupMenuItem();
            item.Header = TopPopupMenu.FileMenu.Titles.AllAvailableMusic;
            ctrl_Lanbevik_PopUpMenu.AddItem(false, item, Lanbevik_TopMenu_AllAvailableMusicClicked);

            item = new PopupMenuItem();
            item.Header = TopPopupMenu.FileMenu.Titles.WhatNew;
            ctrl_Lanbevik_PopUpMenu.AddItem(false, item, Lanbevik_TopMenu_WhatsNewClicked);

            item = new PopupMenuItem();
            item.Header = TopPopupMenu.FileMenu.Titles.MyLanbevik;
            ctrl_Lanbevik_PopUpMenu.AddItem(false, item, Lanbevik_TopMenu_MyLanbevikClicked);

            item = new PopupMenuItem();
            item.Header = TopPopupMenu.FileMenu.Titles.Charts;
            ctrl_Lanbevik_PopUpMenu.AddItem(false, item, Lanbevik_TopMenu_ChartsClicked);

            item = new PopupMenuItem();
            item.Header = TopPopupMenu.FileMenu.Titles.Sharelists;
            ctrl_Lanbevik_PopUpMenu.AddItem(false, item, Lanbevik_TopMenu_SharelistsClicked);

            item = new PopupMenuItem();
            item.Header = TopPopupMenu.FileMenu.Titles.Exit;
            ctrl_Lanbevik_PopUpMenu.AddItem(false, item, Lanbevik_TopMenu_ExitClicked);

            // File menu for playlist
            item = new PopupMenuItem();
            item.Header = TopPopupMenu.FileMenu.Titles.CreateNewPlaylist;
            // Create new playlist is offered from both the File menu and the Playlist menu,
            // through the same handler.
            ctrl_File_PopUpMenu.AddItem(false, item, new RoutedEventHandler(Playlist_TopMenu_NewPlaylistClicked));

            item = new PopupMenuItem();
            item.Header = TopPopupMenu.FileMenu.Titles.CreateNewSharelist;
            ctrl_File_PopUpMenu.AddItem(false, item, new RoutedEventHandler(Playlist_TopMenu_NewSharelistClicked));

            item = new PopupMenuItem();
            item.Header = TopPopupMenu.FileMenu.Titles.AddtoLibrary;
            // Add to library appears in the File and Tools menus with one handler.
            ctrl_File_PopUpMenu.AddItem(false, item, new RoutedEventHandler(Tools_TopMenu_AddToLibraryClicked));

            item = new PopupMenuItem();
            item.Header = TopPopupMenu.FileMenu.Titles.Exit;
            ctrl_File_PopUpMenu.AddItem(false, item, Lanbevik_TopMenu_ExitClicked);

            //CreateNew
            item = new PopupMenuItem();
            item.Header = TopPopupMenu.FileMenu.Titles.CreateNew;
            // The Playlist menu holds create, edit, refresh and delete, in that order.
            ctrl_Playlist_PopUpMenu.AddItem(false, item, new RoutedEventHandler(Playlist_TopMenu_NewPlaylistClicked));

            //Edit
            item = new PopupMenuItem();
            item.Header = TopPopupMenu.FileMenu.Titles.Edit;
            ctrl_Playlist_PopUpMenu.AddItem(false, item, new RoutedEventHandler(Playlist_TopMenu_RenamePlaylistClicked));

            //Refresh
            item = new PopupMenuItem();
            item.Header = TopPopupMenu.FileMenu.Titles.Refresh;
            ctrl_Playlist_PopUpMenu.AddItem(false, item, new RoutedEventHandler(Playlist_TopMenu_RefreshPlaylistClicked));

            //Delete
            item = new PopupMenuItem();
            item.Header = TopPopupMenu.FileMenu.Titles.Delete;
            ctrl_Playlist_PopUpMenu.AddItem(false, item, new RoutedEventHandler(Playlist_TopMenu_DeletePlaylistClicked));

            // The Showing handler runs each time the Playlist menu opens, after its four entries
            // above exist.
            ctrl_Playlist_PopUpMenu.Showing += new RoutedEventHandler(ctrl_Playlist_PopUpMenu_Showing);

            //AddToLibrary
            item = new PopupMenuItem();
            item.Header = TopPopupMenu.FileMenu.Titles.AddtoLibrary;
            ctrl_Tools_PopUpMenu.AddItem(false, item, new RoutedEventHandler(Tools_TopMenu_AddToLibraryClicked));

            // Settings
            item = new PopupMenuItem();
            item.Header = TopPopupMenu.FileMenu.Titles.Settings;
            // Settings appears in both the Tools and Edit menus, each opening the same options
            // handler.
            ctrl_Tools_PopUpMenu.AddItem(false, item, new RoutedEventHandler(Tools_TopMenu_OptionsClicked));

            //Edit settings
            item = new PopupMenuItem();
            item.Header = TopPopupMenu.FileMenu.Titles.Settings;
            ctrl_Edit_PopUpMenu.AddItem(false, item, new RoutedEventHandler(Tools_TopMenu_OptionsClicked));

            // Support
            item = new PopupMenuItem();
            item.Header = TopPopupMenu.FileMenu.Titles.Support;
            // The Help menu gets four entries in this order: support, FAQs, about and user guide.
            ctrl_Help_PopUpMenu.AddItem(false, item, new RoutedEventHandler(Help_TopMenu_ContactClicked));

            // Faq
            item = new PopupMenuItem();
            item.Header = TopPopupMenu.FileMenu.Titles.FAQs;
            ctrl_Help_PopUpMenu.AddItem(false, item, new RoutedEventHandler(Help_TopMenu_FaqClicked));

            // Help menu
            item = new PopupMenuItem();
            item.Header = TopPopupMenu.FileMenu.Titles.AboutLanbevik;
            ctrl_Help_PopUpMenu.AddItem(false, item, new RoutedEventHandler(Tools_TopMenu_HelpAboutClicked));

            // User Guide
            item = new PopupMenuItem();
            item.Header = TopPopupMenu.FileMenu.Titles.UserGuide;
            ctrl_Help_PopUpMenu.AddItem(false, item, new RoutedEventHandler(Tools_TopMenu_UserGuideClicked));

            DoLog(new LogInfo("File menu initialized.", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Start, ""));


            // Initialize downloads downloader control
            DoLog(new LogInfo("Initializing DLM...", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Start, ""));
            // Force to apply template to access to internal controls.
            ctrlDownloader.ApplyTemplate();
            // The downloader reports count changes, a finished file, cancels, deletions and a
            // change in whether a file downloads silently, each to its own page handler.
            ctrlDownloader.ActiveDownloadCountChanged += new EventHandler<ActiveDownloadCountChangedEventArgs>(ctrlDownloader_ActiveDownloadCountChanged);
            ctrlDownloader.SingleFileDownloadFinished += new EventHandler<DownloadedContentEventArgs>(ctrlDownloader_SingleFileDownloadFinished);
            ctrlDownloader.DownloadCanceled += new EventHandler<DownloadableContentInfoEventArgs>(ctrlDownloader_DownloadCanceled);
            ctrlDownloader.DownloadDeleted += new EventHandler<DownloadableContentInfoEventArgs>(ctrlDownloader_DownloadDeleted);
            ctrlDownloader.OnLogReady += new EventHandler<LoggerEventArgs>(_OnLogReady);
            ctrlDownloader.IsFileDownloadSilentChanged += new EventHandler<DownloadedContentEventArgs>(ctrlDownloader_IsFileDownloadSilentChanged);

            DoLog(new LogInfo("DLM initialized.", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Start, ""));

            // Client search module
            DoLog(new LogInfo("Initializing search module...", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Start, ""));
            // The main search box and the search-home box each have their own key-up and button
            // handlers.
            ctrlSearchBox.KeyUp += new KeyEventHandler(ctrlSearchBox_KeyUp);
            ctrlSearchHomeBox.KeyUp += new KeyEventHandler(ctrlSearchHomeBox_KeyUp);
            List<string> searchOptionList = new List<string>
            {
                ApplicationStrings.SiteText,
                ApplicationStrings.LibraryText
            };
            // The search scope offers site and library, in that order.
            searchOption.ItemsSource = searchOptionList;
            // The search option starts on the first entry, which is the site option.
            searchOption.SelectedItem = searchOptionList.FirstOrDefault();
            ButtonSearch.Click += new RoutedEventHandler(ButtonSearch_Click);
            ButtonSearchHome.Click += new RoutedEventHandler(ButtonSearchHome_Click);
            DoLog(new LogInfo("Search module initialized.", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Start, ""));

            // Window buttons
            DoLog(new LogInfo("Initializing window buttons...", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Start, ""));
            WindowClose.Click += new RoutedEventHandler(WindowClose_Click);
            WindowMinimize.Click += new RoutedEventHandler(WindowMinimize_Click);
            WindowMaximize.Click += new RoutedEventHandler(WindowMaximize_Click);
            DoLog(new LogInfo("Window buttons initialized.", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Start, ""));

            // The four browser children are added after the tree is bound, so they appear through
            // the bound node's Items. They use an image path rather than a XAML icon, keep their
            // help text collapsed and cannot be deleted.
            _browserTreeItem.Items.Add(
                new TreeItem
                    {
                        NodeType = TreeItem.Type.SearchHome
                        ,
                        Image = new Uri("Icons/Home.png", UriKind.Relative)
                        ,
                        Title = TreeNodes.LanbeVikSearch
                        ,
                        AllowDrop = false
                        ,
                        HelpTextVisibility = Visibility.Collapsed
                        ,
                        NodeName = TreeNodes.LanbeVikSearch
                        ,
                        IsDeleteAllowed = false
                    }
            );

            // This node and the two after it carry a GetPlaylistUrl; the search node above has
            // none.
            _browserTreeItem.Items.Add(
                new TreeItem
                {
                    NodeType = TreeItem.Type.AllAvailableMusic
                    ,
                    Image = new Uri("Icons/AllAvailablemusic.png", UriKind.Relative)
                    ,
                    Title = TreeNodes.LanbeVikAllAvailableMusic
                    ,
                    AllowDrop = false
                    ,
                    HelpTextVisibility = Visibility.Collapsed
                    ,
                    NodeName = TreeNodes.LanbeVikAllAvailableMusic
                    ,
                    IsDeleteAllowed = false
                    ,
                    GetPlaylistUrl = new Uri("http://portal.example/allAvailable.do?ver=VS.2013.08.07.002&action=getAvailableMusic")
                }
            );

            // The What's New and Charts nodes reuse the AllAvailableMusic node type. They differ
            // only in their GetPlaylistUrl.
            _browserTreeItem.Items.Add(
                new TreeItem
                {
                    NodeType = TreeItem.Type.AllAvailableMusic
                    ,
                    Image = new Uri("Icons/whats new.png", UriKind.Relative)
                    ,
                    Title = TreeNodes.LanbeVikWhatsNew
                    ,
                    AllowDrop = false
                    ,
                    HelpTextVisibility = Visibility.Collapsed
                    ,
                    NodeName = TreeNodes.LanbeVikWhatsNew
                    ,
                    IsDeleteAllowed = false
                    ,
                    GetPlaylistUrl = new Uri("http://portal.example/loginUserAction.do?ver=VS.2013.08.07.002&action=whatsNewPage")
                }
            );

            _browserTreeItem.Items.Add(
                new TreeItem
                {
                    NodeType = TreeItem.Type.AllAvailableMusic
                    ,
                    Image = new Uri("Icons/charts.png", UriKind.Relative)
                    ,
                    Title = TreeNodes.LanbeVikCharts
                    ,
                    AllowDrop = false
                    ,
                    HelpTextVisibility = Visibility.Collapsed
                    ,
                    NodeName = TreeNodes.LanbeVikCharts
                    ,
                    IsDeleteAllowed = false
                    ,
                    GetPlaylistUrl = new Uri("http://portal.example/chartAction.do?ver=VS.2013.08.07.002&action=chart")
                }
            );


            // Bookmarked radios
            ObservableCollection<RadioVisited> bookmarkList = new ObservableCollection<RadioVisited>();
            // This empty list is replaced by the one read from BookmarkRadios.xml.
            List<FavouriteRadios> bookmarkRadios = new List<FavouriteRadios>();

            // Bookmarks are sorted by title. Each bookmark is added both as a child node of the
            // radio tree and as an entry in the favourites image list.
            bookmarkRadios = _linkVisitedService.GetAllBookmarkRadios(System.IO.Path.Combine(InitializationParameters.MLRootFolderPath, "BookmarkRadios.xml"));
            // OrderBy uses the default string comparer, so titles sort in the current culture's
            // order and a null title comes first.
            bookmarkRadios = bookmarkRadios.OrderBy(r => r.Title).ToList<FavouriteRadios>();
            foreach (var bookmarkRadio in bookmarkRadios)
            {
              // Each bookmark node shows the radio bookmark icon and can be deleted. Its help text
              // is the fixed help prefix, then the title, then a double quote: a bookmark titled
              // Jazz gives the prefix followed by Jazz and a quote. A null title adds nothing to
              // the text.
              _radioTreeItem.Items.Add(
                    new TreeItem
                    {
                      NodeType = TreeItem.Type.RadioBookmark
                      ,
                      XamlIcon = (DataTemplate)_iconsTree.Resources["RadioBookmarkIcon"]
                      ,
                      Title = bookmarkRadio.Title
                      ,
                      AllowDrop = false
                      ,
                      HelpTextVisibility = Visibility.Visible
                      ,
                      HelpText = TreeNodes.LanbeVikRadioItemHelpText + bookmarkRadio.Title + "\""
                      ,
                      NodeName = bookmarkRadio.Title
                      ,
                      IsDeleteAllowed = true
                      ,
                      RadioBookmarkURL = bookmarkRadio.Url
                    }
               );

                // Null fields are replaced with empty strings before the RadioVisited entry is
                // built. The tree node above uses Title and Url as they stand.
                string bookmarkRadioTitle = string.Empty;
                string bookmarkRadioUrl = string.Empty;
                string bookmarkRadioImageUrl = string.Empty;

                if (bookmarkRadio.Title != null) bookmarkRadioTitle =  bookmarkRadio.Title;
                if (bookmarkRadio.Url != null) bookmarkRadioUrl = bookmarkRadio.Url;
                if (bookmarkRadio.ImageUrl != null) bookmarkRadioImageUrl = bookmarkRadio.ImageUrl;

                bookmarkList.Add(new RadioVisited(bookmarkRadioTitle, bookmarkRadioUrl, bookmarkRadioImageUrl));
            }

            // The image list shows the same bookmarks as the tree, but from a separate collection.
            // A later change to one therefore does not reach the other.
            ctrlRadioBookmarkImageListBox.HeaderName = ApplicationStrings.FavoriteRadiosText;
            ctrlRadioBookmarkImageListBox.LinkItemsSource = bookmarkList;
            // A click on a favourite passes its string to RadioBookmarkImageListBox_Click.
            ctrlRadioBookmarkImageListBox.ListBoxClick += new EventHandler<CustomEventArgs<string>>(RadioBookmarkImageListBox_Click);
            ctrlRadioBookmarkImageListBox.NoDatamessage = ApplicationStrings.NofavoriteradioText;

            // Quick Links
            DoLog(new LogInfo("Initializing quick links", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Start, ""));
            // Several links share handlers: SupportLink uses the support quick link handler, and
            // ArtistCatalogLink uses the all-available-music handler.
            HomeQuickLink.Click += new RoutedEventHandler(HomeQuickLink_Click);
            AllAvailablemusicQuickLink.Click += new RoutedEventHandler(AllAvailablemusicQuickLink_Click);
            WhatsNewQuickLink.Click += new RoutedEventHandler(WhatsNewQuickLink_Click);
            MyLanbevikQuickLink.Click += new RoutedEventHandler(MyLanbevikQuickLink_Click);
            ChartsQuickLink.Click += new RoutedEventHandler(ChartsQuickLink_Click);
            PlaylistsQuickLink.Click += new RoutedEventHandler(PlaylistsQuickLink_Click);
            SupportQuickLink.Click += new RoutedEventHandler(SupportQuickLink_Click);
            ReportBugQuickLink.Click += new RoutedEventHandler(ReportBugQuickLink_Click);
            TermsConditionsLink.Click += new RoutedEventHandler(TermsConditionsQuickLink_Click);
            SupportLink.Click += new RoutedEventHandler(SupportQuickLink_Click);
            ArtistCatalogLink.Click += new RoutedEventHandler(AllAvailablemusicQuickLink_Click);
            DoLog(new LogInfo("Quick links initialized.", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Start, ""));

            DoLog(new LogInfo("Initializing sign in/out buttons.", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Start, ""));
            // The button text joins the localized sign-in and sign-up words with a slash.
            SignInButton.Content = ApplicationStrings.signinText + " / " + ApplicationStrings.signupText;
            SignInButton.Click += new RoutedEventHandler(SignInButton_Click);
            DoLog(new LogInfo("Sign in/out buttons initialized.", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Start, ""));

          ButtonAmazon.Click += new RoutedEventHandler(ButtonAmazon_Click);
          ButtonTwitter.Click +=  new RoutedEventHandler(ButtonTwitter_Click);
          ButtonFacebook.Click += new RoutedEventHandler(ButtonFacebook_Click);

          // Check if session already signed in
          if (InitializationParameters.IsCheckAuthentication)
          {
             
              if (_browserTreeItem != null)
              {
                  _checkAuthentication = false;
                  // The tracks from GetAllTracks are copied into a new observable collection on
                  // the media library node. The grid is then loaded from that node with true as
                  // its second argument.
                  _mediaLibraryTreeItem.PlaylistItems = new System.Collections.ObjectModel.ObservableCollection<PlaylistItem>(_playlistService.GetAllTracks());
                  ctrlDataGridPlaylist.LoadPlaylistItems(_mediaLibraryTreeItem, true);
                  // CheckInitialSession runs after the grid load call, so the library has been
                  // handed to the grid before the session check starts.
                  CheckInitialSession();
              }
          }
          else
          {
              if (_mediaLibraryTreeItem != null)  ctrlTreeView.SetSelectedItem(_mediaLibraryTreeItem, _mediaLibraryTreeItem.Parent);
          }
           

          // This timer is a local variable; its first tick, 2 seconds on, refreshes the ads and
          // stops it.
          DispatcherTimer _adsRefreshDispatcherTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 2) };
          // The lambda passes the local timer to the tick method, so the timer can be reached
          // after Init returns.
          _adsRefreshDispatcherTimer.Tick += (s, e) => AdsRefreshDispatcherTimer_Tick(_adsRefreshDispatcherTimer);
          _adsRefreshDispatcherTimer.Start();

          // Ads are refreshed once right away, rather than waiting for the first timer tick.
          RefreshAds(null);

        
           // The firstRun.xml marker in isolated storage makes this block run only once per local
           // store. On that first run, empty playlists are deleted and the marker is then saved.
           if (!IsoStoreManager.FileExists( "firstRun.xml", IsoStoreManager.StoreType.LocalStore))
            {
                _playlistService.DeleteEmptyPlaylist();
                IsoStoreManager.SaveData("true",  "firstRun.xml", IsoStoreManager.StoreType.LocalStore);
            }

          DispatcherTimer _userGuidePopupDispatcherTimer;
          // The flag is read as text from the same application settings store as the Settings
          // field, not as a bool.
          string showUserGuidePopup = CommonMethod.GetValueFromIsolatedMemory(Settings, "ShowUserGuidePopup");
          // The guide popup is shown when no value is stored, or when the stored value parses as
          // true. Any other stored text makes Convert.ToBoolean throw.
          if (String.IsNullOrEmpty(showUserGuidePopup) || Convert.ToBoolean(showUserGuidePopup))
          {
              // The timer is created only when the guide may be shown. When the stored value is
              // false, no tick, animation change or guide offer happens at all.
              _userGuidePopupDispatcherTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(2000) };
              _userGuidePopupDispatcherTimer.Tick += new EventHandler((s, e) =>
              {
                  // IsChecked is a nullable bool. It is tested for null before the cast.
                  if (userGuidePopupDontShowAgain.IsChecked != null && (bool) userGuidePopupDontShowAgain.IsChecked)
                  {
                      // Only the text False is ever stored here. Convert.ToBoolean reads it as
                      // false at later starts, so the guide timer is not created again.
                      CommonMethod.SaveValueIntoIsolatedMemory(Settings, "ShowUserGuidePopup", "False");
                      ShowUserGuidePopup = false;
                  }

                  // The guide is offered unless "don't show again" was just chosen.
                  if (ShowUserGuidePopup)
                      UserGuidePopupDispatcherTimer_Tick(_userGuidePopupDispatcherTimer);

                  UserGuidePopup.PlayAnimation = false;
                  
                  // The timer stops after its first tick. So the popup animation is switched off,
                  // and the "don't show again" choice saved, just once, about 2 seconds after
                  // startup.
                  _userGuidePopupDispatcherTimer.Stop();
              });

              _userGuidePopupDispatcherTimer.Start();

          }

          // Playlists are loaded last, after the tree and the playlist service handlers are in
          // place. Their completion events therefore find the nodes and handlers ready.
          _playlistService.LoadPlaylistsAsync(InitializationParameters.MLRootFolderPath);

        }
    }
}
