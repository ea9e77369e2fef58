using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Zaldalin.Solsavan.CustomTreeView;
using Zaldalin.Solsavan.Logger;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Services
{
    /// <summary>
    /// The account's playlists and share lists kept on the portal. The tree answer holds Node
    /// elements (NodeType, PlaylistID, Title, TrackCount, Owner, GetPlaylistUrl, and child Nodes
    /// under Items); a list's answer holds its Track elements. The lists 3 (recently played) and 5
    /// (top played) change on every play, 4 (recently downloaded) on every download.
    /// </summary>
    public class DynamicPlaylistService : ILogReporter
    {
        private readonly List<TreeItem> _tree = new List<TreeItem>();

        public event EventHandler<GetDynamicTreeCompletedEventArgs> GetDynamicTreeCompleted;
        public event EventHandler<LoadDynamicTreePlaylistItemsCompletedEventArgs> LoadPlaylistItemsCompleted;
        public event EventHandler<LoggerEventArgs> OnLogReady;

        public void GetDynamicPlaylistTree(string url)
        {
            var request = new RequestsService();
            request.GetResponseCompleted += (s, e) =>
            {
                GetDynamicTreeCompletedEventArgs args;
                try
                {
                    List<TreeItem> nodes = Answer(e).Elements("Node").Select(n => ParseNode(n, 0)).ToList();
                    _tree.Clear();
                    _tree.AddRange(nodes);
                    foreach (TreeItem node in nodes.SelectMany(WithChildren))
                    {
                        node.PropertyChanged += TreeItem_PropertyChanged;
                    }
                    args = new GetDynamicTreeCompletedEventArgs(nodes);
                }
                catch (Exception ex)
                {
                    DoLog(ex, "GetDynamicPlaylistTree");
                    args = new GetDynamicTreeCompletedEventArgs(ex);
                }
                GetDynamicTreeCompleted.IfNotNull(h => h(this, args));
            };
            request.Get(url, string.Empty);
        }

        /// <summary>
        /// Loads a list's tracks into the node (PlaylistItems) from its GetPlaylistUrl.
        /// </summary>
        public void LoadPlaylistItems(TreeItem item)
        {
            var request = new RequestsService();
            request.GetResponseCompleted += (s, e) =>
            {
                LoadDynamicTreePlaylistItemsCompletedEventArgs args;
                try
                {
                    item.PlaylistItems = new ObservableCollection<PlaylistItem>(Answer(e).Descendants("Track").Select(XmlParsingService.ParseTrack));
                    item.IsItemOld = false;
                    args = new LoadDynamicTreePlaylistItemsCompletedEventArgs(item);
                }
                catch (Exception ex)
                {
                    DoLog(ex, "LoadPlaylistItems");
                    args = new LoadDynamicTreePlaylistItemsCompletedEventArgs(ex);
                }
                LoadPlaylistItemsCompleted.IfNotNull(h => h(this, args));
            };
            request.Get(item.GetPlaylistUrl.AbsoluteUri, string.Empty);
        }

        public void ClearDynamicTree()
        {
            _tree.Clear();
        }

        /// <summary>
        /// Marks as old (to load again) the lists the event changes, and the active list when its
        /// authentication failed.
        /// </summary>
        public void ApplyRefreshEventOnDynamicTree(TreeItem.RefreshEventType refreshEvent, TreeItem active)
        {
            foreach (TreeItem node in _tree.SelectMany(n => new[] { n }.Concat(n.Items)).Where(n => n.RefreshEvents != null && n.RefreshEvents.Contains(refreshEvent)))
            {
                node.IsItemOld = true;
            }
            if (active != null && refreshEvent == TreeItem.RefreshEventType.AuthenticationFailed)
            {
                active.IsItemOld = true;
            }
        }

        /// <summary>
        /// The refresh path: a node of the tree marked old (IsItemOld) loads its items again.
        /// </summary>
        private void TreeItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = (TreeItem)sender;
            if (e.PropertyName == "IsItemOld" && item.IsItemOld)
            {
                RefreshItems(item);
            }
        }

        /// <summary>
        /// Loads a list's items again; a node holding lists (the subscribed share lists) has each of
        /// its lists load theirs.
        /// </summary>
        private void RefreshItems(TreeItem item)
        {
            if (item.Items.Count > 0)
            {
                foreach (TreeItem child in item.Items.ToList())
                {
                    RefreshItems(child);
                }
                item.IsItemOld = false;
            }
            else if (item.GetPlaylistUrl != null)
            {
                LoadPlaylistItems(item);
            }
        }

        private static IEnumerable<TreeItem> WithChildren(TreeItem item)
        {
            return new[] { item }.Concat(item.Items.SelectMany(WithChildren));
        }

        /// <summary>
        /// The share-list body the portal's addPlaylistAndTracks reads.
        /// </summary>
        public string CreateStreamingtracklist(List<string> trackIds, string name)
        {
            return new XElement("StreamingSharelist", new XElement("Name", name), new XElement("TrackIds", trackIds.Select(id => new XElement("TrackId", id)))).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// The node of the share list the portal saved, or null with the portal's error message.
        /// </summary>
        public TreeItem ParseSaveStreamingResponse(string response, out string error)
        {
            XElement r = XElement.Parse(response);
            error = (string)r.Element("Status") == "success" ? null : (string)r.Element("ErrorMessage");
            return error == null && r.Element("Node") != null ? ParseNode(r.Element("Node"), 0) : null;
        }

        /// <summary>
        /// A tree node and its children.
        /// </summary>
        internal static TreeItem ParseNode(XElement n, int parentId)
        {
            int id = (int?)n.Element("PlaylistID") ?? 0;
            string title = (string)n.Element("Title");
            var item = new TreeItem
            {
                NodeType = (TreeItem.Type)Enum.Parse(typeof(TreeItem.Type), (string)n.Element("NodeType")),
                PlaylistID = id,
                ParentTreeNodeID = parentId,
                SharelistId = id.ToString(System.Globalization.CultureInfo.InvariantCulture),
                Title = title,
                NodeName = title,
                HelpText = title,
                PlaylistSummary = title,
                GetPlaylistUrl = string.IsNullOrEmpty((string)n.Element("GetPlaylistUrl")) ? null : new Uri((string)n.Element("GetPlaylistUrl")),
                RefreshEvents = new List<TreeItem.RefreshEventType>(),
                AllowDrop = false
            };
            if (id == 3 || id == 5) item.RefreshEvents.Add(TreeItem.RefreshEventType.OnEveryPlay);
            if (id == 4) item.RefreshEvents.Add(TreeItem.RefreshEventType.OnEveryDownload);
            foreach (XElement child in n.Elements("Items").Elements("Node"))
            {
                item.Items.Add(ParseNode(child, id));
            }
            return item;
        }

        /// <summary>
        /// The answer's root; a Status other than success is an error with the portal's message.
        /// </summary>
        private static XElement Answer(PostGetRequestCompletedEventArgs e)
        {
            if (e.Error != null) throw e.Error;
            XElement r = XElement.Parse(e.Response);
            if ((string)r.Element("Status") != "success") throw new InvalidOperationException((string)r.Element("ErrorMessage"));
            return r;
        }

        private void DoLog(Exception e, string method)
        {
            OnLogReady.IfNotNull(h => h(this, new LoggerEventArgs(new LogInfo(e, method, LogInfo.LogType.Error))));
        }
    }
}
