/*
 * Models one node of a bindable tree: a TreeItem holds display data (title, icon, help text),
 * playlist, share list and radio data, and an observable collection of child TreeItems, so nodes
 * nest to any depth. Most property setters compare the new value with the stored one. Only when
 * the two differ do they store the value and call OnPropertyChanged with the property's name,
 * which raises PropertyChanged for any bound view. IsDeleteAllowed, TreeItemReorderState,
 * PlaylistID, ParentTreeNodeID and the two public flag fields change without raising it. The
 * nested enums give node kinds, refresh triggers and reorder states, several of them under more
 * than one name.
 */
namespace Zaldalin.Solsavan.CustomTreeView
{
    /// <summary> Encapsulate all the data and attributes of TreeItem with a collection of items forming an object associated with a particular Tree node </summary>
    public class TreeItem : Controls.TreeViewItemExtended, System.ComponentModel.INotifyPropertyChanged
    {
        string _title;                                                                  // Exposed title for TreeItem; Tree dependant
        string _nodeName;                                                               // Hidden for string value for TreeItem
        string _radioBookmarkURL;
        /// <summary>
        /// Holds the nested TreeItem.Type enum, not System.Type, because the nested name hides the
        /// system one inside this class. Left unset, it is 0, which is Root.
        /// </summary>
        Type _type;                                                                     // Type of TreeItem
        System.Uri _image;                                                              // Source link for the image
        /// <summary>
        /// Compared by reference in the XamlIcon setter, so assigning the same DataTemplate
        /// instance again raises nothing.
        /// </summary>
        System.Windows.DataTemplate _xamlIcon;
        string _filePath;                                                               // Path to item associated instance
        string _helpText;
        /// <summary>
        /// Starts as Collapsed rather than at the enum's default value, so help text stays hidden
        /// until a caller changes this.
        /// </summary>
        System.Windows.Visibility _helpTextVisibility = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// Set by both constructors, so Items is not null after construction unless a caller later
        /// assigns null.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<TreeItem> _items;          // Collection of child TreeItems object instances
        string _playlistSummary;
        System.Uri _getPlaylistUrl;
        /// <summary>
        /// Null until RefreshEvents is assigned, because no constructor creates a list.
        /// </summary>
        System.Collections.Generic.List<RefreshEventType> _refreshEvents;
        bool _isAutoLoadItem;
        bool _isItemOld;
        /// <summary>
        /// Also null until assigned, so readers of PlaylistItems must allow for a missing
        /// collection.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<Microsoft.SilverlightMediaFramework.Core.Media.PlaylistItem> _playlistItems; // Collection of Playlist items for meta
        bool _isDeleteAllowed;                                                          // Flag for whether deletion of this item is allowed
        /// <summary>
        /// A default SortDescription has no property name and Ascending direction. The setter
        /// compares with the struct's equality operator, which checks both parts.
        /// </summary>
        System.ComponentModel.SortDescription _sortDescriptionDataGrid = new System.ComponentModel.SortDescription();
        /// <summary>
        /// Starts at ReorderState.None, value 0, which the alias Resetted also names.
        /// </summary>
        ReorderState _treeItemReorderState;
        string _sharelistId;
        bool _isButtonItem;
        bool _isShowSeparator;
        bool _isFixed;
        string _radioTrackStationId;

        /// <summary> Set on a node left selected at sign-out: it is not clickable until the next sign-in </summary>
        public bool _isLoggedOut;

        /// <summary> Set on the home node when it stands for the radio </summary>
        public bool _isRadioNode;

        /// <summary> Enumeration lists of known types TreeItem.cs </summary>
        public enum Type { Root, MediaLibrary, Downloads, Streaming, Browser, PlaylistsRoot, PlaylistItem, Radio, BrowserLoading, DynamicPlaylistRoot, DynamicPlaylistItem, BrowserItem, SharelistRoot, SharelistItem, RadioBookmarkItem, RadioCurrentPlayingItem, SubscribedSharelistRoot, SubscribedSharelistItem, AddPlaylist, SigninSignupPage, SearchHome,
            /// <summary>
            /// Names after SearchHome keep numbering in order. Each alias below takes the value of
            /// the member it names, so Playlist == PlaylistItem is true. Because of this, a switch
            /// cannot have case labels for both an alias and its member, and ToString on such a
            /// value may return either name.
            /// </summary>
            AboutUs, AllAvailableMusic, AutoGenratedPlaylist, BookMarkRadios, BrowserSSL, ChoosePresentPlaylist, DeleteBookmarkedRadios, DynamicPlaylistDefaultNode, FreeRadio, Frequent, FriendsSharelist, GimmeSatellite, HistoryPlaylist, IntelligencePlaylistTree, IntelligencePlaylistWithInfo, InternetMusic, Library, Link, LogoutSignIn, MyFreeRadio, MyMusic, MyPlaylists, MyTracks, OfflinePlaylist, Perferences, PersonalOfflinePlaylist, PersonalPlaylist, PersonalSharelist, PlaylistListRoot, PrivacyPolicy, ProfessionalPlaylists, PromotedPlaylistTree, PromotedPlaylistWithInfo, PublicPlaylist, PublicSharelist, RadioBookmarkChild, RadioItemNode, RadioPreparing, RadioShow, RadioVisited, Recent, RecentSession, RecentVisited, RecentlyPlayedRadios, SearchTree, SearchedTracks, ServiceUrl, SharePlayList, SharelistDefaultNode, SharelistListRoot, Site, SmartPlaylist, StoryBox, Stream, SubscribedPlayList, SubscribedSpecificPlaylist, TimedPlaylist, TimedServerPlaylist, TopRate, UserCreatedPlaylist, UserFavorite, UserType, VideoTracklist,
            // Other names the callers use for the node types above.
            RadioBookmark = RadioBookmarkItem, RadioBookMark = RadioBookmarkItem, LanbeVikRadioBookmark = RadioBookmarkItem, LanbeVikRadio = RadioCurrentPlayingItem, LanbevikRadio = RadioCurrentPlayingItem, RadioStation = RadioCurrentPlayingItem, RadioArtist = RadioCurrentPlayingItem, ActiveRadioArtist = RadioCurrentPlayingItem, Station = RadioCurrentPlayingItem, ActiveRadio = Radio, DownloadContainer = Downloads, Downloader = Downloads, DownloadTree = Downloads, PlaylistContainer = PlaylistsRoot, Playlists = PlaylistsRoot, Playlist = PlaylistItem, HomePageNewPlaylist = AddPlaylist, AddForPlaylist = AddPlaylist, PlaylistCreateNew = AddPlaylist, YourMediaLibrary = MediaLibrary, BrowserTree = Browser, BrowserLoadingHolder = BrowserLoading, DynamicPlaylistTree = DynamicPlaylistRoot, DynamicPlaylist = DynamicPlaylistItem, DynamicPlaylistWithInfo = DynamicPlaylistItem, LanbeVikPlaylists = DynamicPlaylistItem, ShareLists = SharelistRoot, Sharelist = SharelistItem, SubscribedShareList = SubscribedSharelistRoot, SubscribedSharelistDefaultHeader = SubscribedSharelistRoot, SusbcribedSharelist = SubscribedSharelistItem, SubscribedSpecificSharelist = SubscribedSharelistItem, UserCreatedSharelist = SharelistItem, SharelistIShared = SharelistItem, SharelistISubscribed = SubscribedSharelistItem, SignIn = SigninSignupPage, ManageAccount = SigninSignupPage, ShareList = Streaming, PortalSharelist = Streaming, PortalPlaylist = MediaLibrary, ConnectedDrive = MediaLibrary, PlaylistsTree = PlaylistItem, File = PlaylistItem };

        /// <summary> Enumeration list of known Refresh Events for TreeItem.cs </summary>
        public enum RefreshEventType { None, OnEveryPlay, OnEveryDownload, OnItemClick, AuthenticationFailed, SmartPlaylist, RecentDownloads = OnEveryDownload };

        /// <summary> Enumeration list of known reorder states for TreeItem.cs </summary>
        public enum ReorderState { None, Reordered, ReorderSaved, ReorderApplied, ReorderedNotSaved, DataGridOrderChange, ReOrdered = Reordered, Reorder = ReorderedNotSaved, Started = ReorderedNotSaved, Finished = ReorderApplied, Resetted = None };

        /// <summary> Constructor, creates an empty collection of child items </summary>
        public TreeItem()
        {
            // Gives the node a child collection from the start, so callers can Add children
            // without a null check. The field is set directly, so no PropertyChanged is raised.
            _items = new System.Collections.ObjectModel.ObservableCollection<TreeItem>();
        }

        /// <summary>
        /// Builds a node that already holds the given children, in argument order. With no
        /// arguments, overload resolution picks the parameterless constructor instead. Passing a
        /// null array makes the foreach throw a NullReferenceException.
        /// </summary>
        public TreeItem(params TreeItem[] myItems)
        {
            // Filling a new collection means later changes to the passed array do not reach the
            // tree. The TreeItem objects themselves are shared, not copied.
            System.Collections.ObjectModel.ObservableCollection<TreeItem> treeItemCollection = new System.Collections.ObjectModel.ObservableCollection<TreeItem>();
            foreach (TreeItem treeItem in myItems)
                treeItemCollection.Add(treeItem);

            // Goes through the Items setter. _items is still null here, so the collection is
            // stored and OnPropertyChanged runs, which raises the event only if a handler is
            // already attached.
            Items = treeItemCollection;
        }

        /// <summary> Get/Set property for the FilePath </summary>
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                // String != compares contents, so assigning an equal string from another instance
                // counts as no change and raises nothing.
                if (_filePath != value)
                {
                    _filePath = value;
                    // The literal must match the property name exactly for bindings to refresh.
                    // Renaming the property without changing it leaves bound views stale, and the
                    // same holds in every setter below.
                    OnPropertyChanged("FilePath");
                }
            }
        }

        /// <summary> Get/Set property for the Title of the item </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        /// <summary> Get/Set property for NodeName </summary>
        public string NodeName
        {
            get { return _nodeName; }
            set
            {
                if (_nodeName != value)
                {
                    _nodeName = value;
                    OnPropertyChanged("NodeName");
                }
            }
        }

        public string HelpText
        {
            get { return _helpText; }
            set
            {
                if (_helpText != value)
                {
                    _helpText = value;
                    OnPropertyChanged("HelpText");
                }
            }
        }

        public System.Windows.Visibility HelpTextVisibility
        {
            get { return _helpTextVisibility; }
            set
            {
                if (_helpTextVisibility != value)
                {
                    _helpTextVisibility = value;
                    // Visibility is an enum, so the comparison is by value.
                    OnPropertyChanged("HelpTextVisibility");
                }
            }
        }

        /// <summary> Get/Set property for Type, note that Type cannot be null or T will default to Root </summary>
        public Type NodeType
        {
            get { return _type; }
            set
            {
                // Comparison is by number, so assigning an alias such as Playlist to a node
                // already typed PlaylistItem raises nothing.
                if (_type != value)
                {
                    _type = value;
                    OnPropertyChanged("NodeType");
                }
            }
        }

        /// <summary> Get/Set property function for image </summary>
        public System.Uri Image
        {
            get { return _image; }
            set
            {
                // System.Uri overloads != to compare the addresses, so a separate but equal Uri
                // instance does not count as a change.
                if (_image != value)
                {
                    _image = value;
                    OnPropertyChanged("Image");
                }
            }
        }

        public System.Windows.DataTemplate XamlIcon
        {
            get { return _xamlIcon; }
            set
            {
                if (_xamlIcon != value)
                {
                    _xamlIcon = value;
                    OnPropertyChanged("XamlIcon");
                }
            }
        }

        public System.ComponentModel.SortDescription SortDescriptionDataGrid
        {
            get { return _sortDescriptionDataGrid; }
            set
            {
                // Uses the struct's operator, so re-sorting on the same property in the same
                // direction is not reported.
                if (_sortDescriptionDataGrid != value)
                {
                    _sortDescriptionDataGrid = value;
                    OnPropertyChanged("SortDescriptionDataGrid");
                }
            }
        }

        public string PlaylistSummary
        {
            get { return _playlistSummary; }
            set
            {
                if (_playlistSummary != value)
                {
                    _playlistSummary = value;
                    OnPropertyChanged("PlaylistSummary");
                }
            }
        }

        public System.Uri GetPlaylistUrl
        {
            get { return _getPlaylistUrl; }
            set
            {
                if (_getPlaylistUrl != value)
                {
                    _getPlaylistUrl = value;
                    OnPropertyChanged("GetPlaylistUrl");
                }
            }
        }

        public string RadioBookmarkURL
        {
            get { return _radioBookmarkURL; }
            set
            {
                if (_radioBookmarkURL != value)
                {
                    _radioBookmarkURL = value;
                    OnPropertyChanged("RadioBookmarkURL");
                }
            }
        }

        public System.Collections.Generic.List<RefreshEventType> RefreshEvents
        {
            get { return _refreshEvents; }
            set
            {
                // Compares list references only. Adding to or removing from the current list in
                // place raises no PropertyChanged; only assigning a different list does.
                if (_refreshEvents != value)
                {
                    _refreshEvents = value;
                    OnPropertyChanged("RefreshEvents");
                }
            }
        }

        public bool IsAutoLoadItem
        {
            get { return _isAutoLoadItem; }
            set
            {
                if (_isAutoLoadItem != value)
                {
                    _isAutoLoadItem = value;
                    OnPropertyChanged("IsAutoLoadItem");
                }
            }
        }

        public bool IsItemOld
        {
            get { return _isItemOld; }
            set
            {
                if (_isItemOld != value)
                {
                    _isItemOld = value;
                    OnPropertyChanged("IsItemOld");
                }

            }
        }

        /// <summary> Get/Set Property Items for child TreeItems </summary>
        public System.Collections.ObjectModel.ObservableCollection<TreeItem> Items 
        {
            get { return _items; }
            set
            {
                // Replacing the whole collection raises PropertyChanged for Items. Adding or
                // removing children in the existing collection is reported instead through the
                // collection's own CollectionChanged event.
                if (_items != value)
                {
                    _items = value;
                    OnPropertyChanged("Items");
                }
            }
        }

        /// <summary> Attaches an observable collection of playlist items to present playlist info </summary>
        public System.Collections.ObjectModel.ObservableCollection<Microsoft.SilverlightMediaFramework.Core.Media.PlaylistItem> PlaylistItems
        {
            get { return _playlistItems; }
            set
            {
                // Reference comparison again: edits to the current collection are seen through its
                // CollectionChanged event, not here.
                if (_playlistItems != value)
                {
                    _playlistItems = value;
                    OnPropertyChanged("PlaylistItems");
                }
            }
        }

        /// <summary> Get/Set property/flag for whether deletion of this TreeItem is allowed </summary>
        public bool IsDeleteAllowed
        {
            get { return _isDeleteAllowed; }
            set
            {
                // Unlike most setters in this class, this one calls no OnPropertyChanged, so a
                // view bound to IsDeleteAllowed does not see later changes.
                if (_isDeleteAllowed != value)
                {
                    _isDeleteAllowed = value;
                }
            }
        }

        public ReorderState TreeItemReorderState
        {
            get { return _treeItemReorderState; }
            set
            {
                // Also stores the value without calling OnPropertyChanged, so bindings to
                // TreeItemReorderState are not told when the state moves, for example from None to
                // Reordered.
                if (_treeItemReorderState != value)
                {
                    _treeItemReorderState = value;
                }
            }
        }
        
        public string SharelistId
        {
            get 
            { 
                return _sharelistId; 
            }
            set
            {
                // Ordinal string comparison, so ids differing only in letter case count as
                // different and raise a notification.
                if (_sharelistId != value)
                {
                    _sharelistId = value;
                    OnPropertyChanged("SharelistId");
                }
            }
        }

        public bool IsButtonItem
        {
            get { return _isButtonItem; }
            set
            {
                if (_isButtonItem != value)
                {
                    _isButtonItem = value;
                    OnPropertyChanged("IsButtonItem");
                }
            }
        }

        public bool IsShowSeparator
        {
            get { return _isShowSeparator; }
            set
            {
                if (_isShowSeparator != value)
                {
                    _isShowSeparator = value;
                    OnPropertyChanged("IsShowSeparator");
                }
            }
        }

        /// <summary> Get/Set the server's id of the playlist or share list this node shows </summary>
        public int PlaylistID { get; set; }

        /// <summary> Get/Set the server's id of the node this node sits under </summary>
        public int ParentTreeNodeID { get; set; }

        /// <summary> Get/Set flag for a node that stays in place (not a user's own playlist) </summary>
        public bool IsFixed
        {
            get { return _isFixed; }
            set
            {
                // A bool comparison, so setting true twice raises PropertyChanged only once.
                if (_isFixed != value)
                {
                    _isFixed = value;
                    OnPropertyChanged("IsFixed");
                }
            }
        }

        /// <summary> Get/Set the station id of the radio this node plays </summary>
        public string RadioTrackStationId
        {
            get { return _radioTrackStationId; }
            set
            {
                if (_radioTrackStationId != value)
                {
                    _radioTrackStationId = value;
                    OnPropertyChanged("RadioTrackStationId");
                }
            }
        }

        /// <summary>
        /// Raised through OnPropertyChanged from the setters above, carrying the changed property's
        /// name.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Virtual, so a subclass can override it to react to changes. An override that skips the
        /// base call stops the event from firing.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot leave a null delegate to invoke.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            // With no subscribers, the event field is null and the call is skipped, so setting
            // properties on an unbound node just stores the values.
            if (handler != null)
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
