/*
 * Handles the results of the command-parsing service for play-all, queue and single-play commands.
 * Parsed tracks go into the streaming list `_activeStreaming` and the player's playlist, then the
 * streaming tree node becomes the active source and any radio node showing an active icon is
 * reset. The play-all and play handlers remove the head entry of the parsing queue and call
 * ProcessCommandParsingQueue on their error, success and exception paths, so the next pending
 * command starts; the queue handler never touches that queue. The state shared between handlers is
 * `_activeStreaming`, `_onePlayItem`, `_streamSong`, `_playAllInitiated`, ActivePlaylist,
 * activeSearchText and playlistSortDescription. Helpers also fill the album strip of the radio
 * list and show and hide the single-stream overlay.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zaldalin.Solsavan.CustomTreeView;
using Microsoft.SilverlightMediaFramework.Core;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Microsoft.SilverlightMediaFramework.Utilities.Extensions;
using Zaldalin.Solsavan.Logger;
using Zaldalin.Solsavan.HorizontalListBoxControl;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Solsavan.Resource;
using System.Windows.Browser;
using System.Windows.Threading;
using Zaldalin.Solsavan.Baseplayer.Host.Controls;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using System.Diagnostics;
using Zaldalin.Solsavan.DataGridPlayList.Controls;
using Zaldalin.Solsavan.Resource.LanguageResources;
using System.Windows.Controls.Primitives;
using Zaldalin.Solsavan.Baseplayer.Host;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    public partial class MainPage : UserControl, ILogReporter
    {
        #region Private Properties

        /// <summary>
        /// Fills the album strip of the radio list from the given tracks and shows or hides its
        /// grid to match the result.
        /// </summary>
        private void SetAlbumsinListItems(List<PlaylistItem> tracks)
        {
            // Builds one entry per distinct album thumbnail, taking the first track that carries
            // it and dropping tracks with a null AlbumArtUrl. For example, tracks with thumbs A, A, B,
            // null, B give two entries: the first A track and the first B track.
            listBoxAlbumsinRadioList.Items = new ObservableCollection<Microsoft.SilverlightMediaFramework.Core.Media.PlaylistItem>((from mediaFile in tracks
                                                                                                                                    where mediaFile.AlbumArtUrl != null
                                                                                                                                    group mediaFile by mediaFile.AlbumArtUrl into groupedMediaFile
                                                                                                                                    select groupedMediaFile.FirstOrDefault()).ToList());
            // The grid is shown only when grouping produced at least one entry; if every track has
            // a null AlbumArtUrl, the list is empty and the grid collapses.
            if (listBoxAlbumsinRadioList!=null && listBoxAlbumsinRadioList.Items.Count > 0)
            {
                gridAlbumsinRadioList.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                gridAlbumsinRadioList.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        #endregion

        #region Playall Get Items From RadioList Callbacks
        /// <summary>
        /// Handle ParsePlayAllCommandStarted event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _cmdParsingService_ParsePlayAllCommandStarted(object sender, System.EventArgs e)
        {

            // The success path of the completion handler later swaps this preparing template for
            // the active one.
            _streamingTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["StreamingIconPreparing"];
        }
        /// <summary>
        /// Handle PlayAllCommandParseCompleted event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _cmdParsingService_PlayAllCommandParseCompleted(object sender, ParsePlayAllCommandCompletedEventArgs e)
        {
            #region Failure
            // On a parse error the streaming list and player playlist are left untouched; only the
            // failed head command is dropped so the next queued command can run.
            if (e.Error != null)
            {
                DoLog(new LogInfo(e.Error, "_cmdParsingService_PlayAllCommandParseCompleted", LogInfo.LogType.Error));
                this.ShowError(ApplicationStrings.StreamAllErrorText, false);
                _cmdParsingService.RemoveFromCommandParsingQueue(0);
                _cmdParsingService.ProcessCommandParsingQueue();
            }
            #endregion
            #region Success
            else
            {
                try
                {
                    // Play-all replaces the streaming list wholesale: an existing list is emptied
                    // in place and a missing one is created, so the Any and Add calls below never
                    // see null.
                    if (_activeStreaming != null)
                    {
                        _activeStreaming.Clear();
                    }
                    else
                    {
                        _activeStreaming = new List<PlaylistItem>();
                    }

                    //REPLACE PLAYLIST
                    //RESET PLAYLIST
                    ctrlPlayer.Player.Playlist.Clear();

                    if (e.Items.Count > 0)
                    {
                        // Items are deduplicated by MediaSource while both lists are filled in the
                        // same order; for example, parsed sources X, Y, X add X and Y only, and
                        // the second X is logged as a duplicate.
                        for (int i = 0; i < e.Items.Count; i++)
                        {
                            DoLog(new LogInfo("Adding items to PlayList", e.Items.Count.ToString(CultureInfo.InvariantCulture), LogInfo.LogType.Debug));
                            if (_activeStreaming.Any(seg => seg.MediaSource == e.Items[i].MediaSource) == false)
                            {
                                _activeStreaming.Add(e.Items[i]);
                                ctrlPlayer.Player.Playlist.Add(e.Items[i]);
                            }
                            else
                            {
                                DoLog(new LogInfo("Tried to add duplicate track - Operation aborted.", "_cmdParsingService_PlayAllCommandParseCompleted", LogInfo.LogType.Debug));
                            }
                            // The jump happens once, for item 0. Both lists were just emptied, so
                            // item 0 always passes the duplicate check and is already in the
                            // playlist when GoToPlaylistItem runs.
                            if (i == 0)
                            {
                                DoLog(new LogInfo("To play the song", e.Items[i].Title, LogInfo.LogType.Debug));
                                ctrlPlayer.Player.GoToPlaylistItem(e.Items[0]);
                                ctrlDataGridPlaylist.SetPlayingItem(e.Items[0]);
                            }
                        }
                    }
                    // The tree title carries the track count while the list has items; an empty
                    // parse result restores the plain streaming title.
                    if (_activeStreaming.Count > 0)
                    {
                        AddCountToTitle(_streamingTreeItem, _activeStreaming.Count);
                    }
                    else
                    {
                        _streamingTreeItem.Title = TreeNodes.LanbeVikStreaming;
                    }
                    // Streaming becomes the active source, and the stored search text and sort
                    // description are reset to empty and default values.
                    ctrlDataGridPlaylist.PlayingFromTreeSelectionName = TreeNodes.LanbeVikStreaming;
                    ActivePlaylist = _streamingTreeItem;
                    activeSearchText = string.Empty;
                    playlistSortDescription = new SortDescription();
                    _streamingTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["StreamingIconActive"];
                    #region RadioList
                    // Each radio bookmark or current-playing radio node still showing its active
                    // template is switched back to its normal one. The equality check compares
                    // template references taken from the same resource dictionary.
                    if (_radioTreeItem.Items != null && _radioTreeItem.Items.Count > 0)
                    {
                        foreach (TreeItem itemRadio in _radioTreeItem.Items)
                        {
                            if (itemRadio.NodeType == TreeItem.Type.RadioBookmark)
                            {
                                if (itemRadio.XamlIcon == (DataTemplate)_iconsTree.Resources["RadioBookmarkIconActive"])
                                {
                                    itemRadio.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioBookmarkIcon"];
                                }
                            }
                            else if (itemRadio.NodeType == TreeItem.Type.RadioCurrentPlayingItem)
                            {
                                if (itemRadio.XamlIcon == (DataTemplate)_iconsTree.Resources["RadioIconActive"])
                                {
                                    itemRadio.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioIconNormal"];
                                }
                            }
                        }
                    }
                    #endregion
                    // The head command is removed only after all the state changes above have
                    // finished.
                    _cmdParsingService.RemoveFromCommandParsingQueue(0);
                    _cmdParsingService.ProcessCommandParsingQueue();
                }
                #region Failure
                catch (Exception exc)
                {
                    // Any exception thrown while applying the result still advances the queue, so
                    // one bad command does not block those behind it.
                    DoLog(new LogInfo(exc, "_cmdParsingService_PlayAllCommandParseCompleted", LogInfo.LogType.Error));
                    _cmdParsingService.RemoveFromCommandParsingQueue(0);
                    _cmdParsingService.ProcessCommandParsingQueue();

                }
                #endregion
                // This runs after both the success and exception paths, but not after a parse
                // error.
                ShowPlayingFromIconOnPlayer();
            }
            #endregion
        }
        #endregion

        #region Queue call backs
        /// <summary>
        /// Handle QueueCommandParseCompleted event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _cmdParsingService_QueueCommandParseCompleted(object sender, ParseQueueCommandCompletedEventArgs e)
        {
            // This handler only reports errors and never removes or advances entries in the
            // command-parsing queue.
            if (e.Error != null)
            {
                DoLog(new LogInfo(e.Error, "_cmdParsingService_QueueCommandParseCompleted", LogInfo.LogType.Error));
                this.ShowError(ApplicationStrings.RestartReinstallMessageText, false);
            }
            else
            {

                // A successful queue result clears the play-all flag, as the play handler also
                // does.
                _playAllInitiated = false;
                if (e.QueueItem.IsAvailable == false)
                {
                    this.ShowError(ApplicationStrings.ItemUnavailableText, false);
                }
                else
                {
                    // An available item is sent as a one-item collection to the playlist service
                    // for the "Media Library" playlist.
                    _playlistService.AddPlaylistItemsAsync("Media Library", new ObservableCollection<Microsoft.SilverlightMediaFramework.Core.Media.PlaylistItem>() { e.QueueItem }, false);
                }
            }
        }
        #endregion

        #region PlayCommandParseCompleted call backs
        /// <summary>
        /// Handle PlayCommandParseCompleted event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _cmdParsingService_PlayCommandParseCompleted(object sender, ParsePlayCommandCompletedEventArgs e)
        {
            // A parse error shows the stream error text and moves the queue on; no streaming state
            // changes.
            if (e.Error != null)
            {
                DoLog(new LogInfo(e.Error, "_cmdParsingService_PlayCommandParseCompleted", LogInfo.LogType.Error));
                this.ShowError(ApplicationStrings.StreamErrorText, false);
                _cmdParsingService.RemoveFromCommandParsingQueue(0);
                _cmdParsingService.ProcessCommandParsingQueue();
                
            }
            else
            {
                try
                {
                    _playAllInitiated = false;
                    // An unavailable item is reported and the queue is advanced, then the method
                    // returns before touching the streaming list, the player or the tree.
                    if (e.PlayItem.IsAvailable == false)
                    {
                        this.ShowError(ApplicationStrings.ItemUnavailableText, false);
                        _cmdParsingService.RemoveFromCommandParsingQueue(0);
                        _cmdParsingService.ProcessCommandParsingQueue();
                        return;
                    }
                    // Both fields hold the parsed item while this handler runs. The success path
                    // nulls them at its end; the early returns and the exception path leave them
                    // set.
                    _onePlayItem = e.PlayItem;
                    _streamSong = _onePlayItem;
                    // Items are matched by MediaSource, not by reference, so a different
                    // PlaylistItem object pointing to the same media counts as already present.
                    if(_activeStreaming.Any(item => item.MediaSource == _onePlayItem.MediaSource) == false)
                    {
                        // When the player is playing from another tree source, its playlist is
                        // rebuilt from the streaming list, so the new item joins the streaming
                        // tracks instead of the other source's tracks.
                        if (ctrlDataGridPlaylist.PlayingFromTreeSelectionName != TreeNodes.LanbeVikStreaming)
                        {
                            ctrlPlayer.Player.Playlist.Clear();
                            foreach (PlaylistItem item in _activeStreaming)
                            {
                                if (ctrlPlayer.Player.Playlist.Contains(item) == false)
                                    ctrlPlayer.Player.Playlist.Add(item);
                            }
                        }
                        else
                        {
                            // When streaming is already the source but the player's playlist is
                            // empty, the source name is cleared; it is set back to streaming once
                            // the item is handled.
                            if (ctrlPlayer.Player.Playlist.Count == 0)
                            {
                                ctrlDataGridPlaylist.PlayingFromTreeSelectionName = string.Empty;
                            }
                        }
                        // The new item is appended before the title update; for example, three
                        // streaming tracks become four and the title shows 4.
                        _activeStreaming.Add(_onePlayItem);
                        if (_activeStreaming.Count > 0)
                        {
                            AddCountToTitle(_streamingTreeItem, _activeStreaming.Count);
                        }
                        else
                        {
                            _streamingTreeItem.Title = TreeNodes.LanbeVikStreaming;
                        }
                    }
                    else
                    {
                        // For a duplicate, the message shows the track title and the queue is
                        // advanced first. If the player's playlist holds a track with the same
                        // MediaSource, the first such track is played and marked in the grid. The
                        // return then skips the active-source and icon updates.
                        this.ShowError(string.Format(CultureInfo.InvariantCulture, ApplicationStrings.TrackAlreadyPresentinStreamingNowText, e.PlayItem.Title), false);
                        _cmdParsingService.RemoveFromCommandParsingQueue(0);
                        _cmdParsingService.ProcessCommandParsingQueue();
                        if (ctrlPlayer.Player.Playlist.Any(seg => seg.MediaSource == _onePlayItem.MediaSource) == true)
                        {
                            PlaylistItem selectedSegment = ctrlPlayer.Player.Playlist.Where(seg => seg.MediaSource == _onePlayItem.MediaSource).ElementAt(0);
                            Play(selectedSegment);
                            ctrlDataGridPlaylist.SetPlayingItem(selectedSegment);
                        }
                        return;
                    }
                    // The item is added to the player's playlist only if no entry with the same
                    // MediaSource exists, which can happen when the rebuild above already included
                    // it.
                    if (ctrlPlayer.Player.Playlist.Any(seg => seg.MediaSource == _onePlayItem.MediaSource) == false)
                    {
                        ctrlPlayer.Player.Playlist.Add(_onePlayItem);
                    }
                    DoLog(new LogInfo("To play the song", _onePlayItem.Title, LogInfo.LogType.Debug));
                    // By this point the item has been appended to the streaming list, so the
                    // lookup finds the first entry with its MediaSource.
                    if (_activeStreaming.Any(mediaitem => mediaitem.MediaSource == _onePlayItem.MediaSource) == true)
                    {
                        // When the player has a current item, its playlist is replaced by a fresh
                        // collection copied from the streaming list, so player order matches
                        // streaming order before the jump. Otherwise the jump uses the existing
                        // playlist.
                        if (ctrlPlayer.Player.CurrentPlaylistItem != null)
                        {
                            DoLog(new LogInfo("Song Playing", _onePlayItem.Title, LogInfo.LogType.Debug));
                            ctrlPlayer.Player.Playlist.Clear();
                            ctrlPlayer.Player.Playlist = new ObservableCollection<PlaylistItem>(_activeStreaming);
                            ctrlPlayer.Player.GoToPlaylistItem(_activeStreaming.Where(item => item.MediaSource == _onePlayItem.MediaSource).FirstOrDefault());
                        }
                        else
                        {
                            DoLog(new LogInfo("Song not Playing", _onePlayItem.Title, LogInfo.LogType.Debug));
                            ctrlPlayer.Player.GoToPlaylistItem(_activeStreaming.Where(item => item.MediaSource == _onePlayItem.MediaSource).FirstOrDefault());
                        }
                        ctrlDataGridPlaylist.SetPlayingItem(_onePlayItem);
                        // The notification text embeds the track title through the
                        // invariant-culture format string and is handed to AddNewNotification.
                        Notification objNote = new Notification(string.Format(CultureInfo.InvariantCulture, ApplicationStrings.TrackAddedinStreamingQueueText, _onePlayItem.Title),
                                                               1,
                                                               ApplicationStrings.OkText,
                                                               ApplicationStrings.CancelText,
                                                               Visibility.Visible,
                                                               Visibility.Collapsed
                                                               );
                        AddNewNotification(objNote);
                    }

                    // These source, search, sort and icon updates match the play-all handler's, so
                    // either command leaves the tree in the same state.
                    ctrlDataGridPlaylist.PlayingFromTreeSelectionName =  TreeNodes.LanbeVikStreaming;
                    ActivePlaylist = _streamingTreeItem;
                    activeSearchText = string.Empty;
                    playlistSortDescription = new SortDescription();
                    _streamingTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["StreamingIconActive"];
                    #region RadioList
                    if (_radioTreeItem.Items != null && _radioTreeItem.Items.Count > 0)
                    {
                        foreach (TreeItem itemRadio in _radioTreeItem.Items)
                        {
                            if (itemRadio.NodeType == TreeItem.Type.RadioBookmark)
                            {
                                if (itemRadio.XamlIcon == (DataTemplate)_iconsTree.Resources["RadioBookmarkIconActive"])
                                {
                                    itemRadio.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioBookmarkIcon"];
                                }
                            }
                            else if (itemRadio.NodeType == TreeItem.Type.RadioCurrentPlayingItem)
                            {
                                if (itemRadio.XamlIcon == (DataTemplate)_iconsTree.Resources["RadioIconActive"])
                                {
                                    itemRadio.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioIconNormal"];
                                }
                            }
                        }
                    }
                    #endregion
                    // The per-command fields are cleared before the queue moves on, so the next
                    // play command starts with them empty.
                    _streamSong = null;

                    _onePlayItem = null;
                    _cmdParsingService.RemoveFromCommandParsingQueue(0);
                    _cmdParsingService.ProcessCommandParsingQueue();
                }
                #region Failure
                catch (Exception exc)
                {
                    // Exceptions are logged and the queue is advanced. If the duplicate branch had
                    // already advanced it before throwing, the advance runs again here.
                    DoLog(new LogInfo(exc, "_cmdParsingService_PlayCommandParseCompleted", LogInfo.LogType.Error));
                    _cmdParsingService.RemoveFromCommandParsingQueue(0);
                    _cmdParsingService.ProcessCommandParsingQueue();
                }
                #endregion
                // This runs after the success and exception paths only; the early returns for
                // unavailable and duplicate items skip it.
                ShowPlayingFromIconOnPlayer();
            }
        }

        #endregion
        #region Overlay Notification
        /// <summary>
        /// A null item does nothing, and the overlay stays in its current state.
        /// </summary>
        private void ShowNotification(PlaylistItem objPlaylistItem)
        { 
            if (objPlaylistItem != null)
            {
                spSingleStream.Visibility = Visibility.Visible;
                string strTitle=objPlaylistItem.Title;
                // Titles longer than 200 characters are cut to 200 plus an ellipsis, so a
                // 250-character title becomes 203 characters. A null title is skipped here and
                // concatenates as an empty string.
                if (strTitle != null && strTitle.Length > 200)
                {
                    strTitle = strTitle.Substring(0, 200) + "...";
                }
                tbSingleStreamStart.Text = "‘" + strTitle + "’ queued in your ";
                tbSingleStreamEnd.Text = ". Wanna play it now? ";

                // The overlay hides itself 5 seconds after the entrance animation starts; the
                // handler is taken off first, so each showing leaves it attached once.
                _notificationTimer.Interval = TimeSpan.FromSeconds(5);
                _notificationTimer.Tick -= new EventHandler(HideNotification);
                _notificationTimer.Tick += new EventHandler(HideNotification);
                _notificationTimer.Start();
                myStoryboard.Begin();
            }
        }
        /// <summary>
        /// Stopping the timer means each ShowNotification call produces a single Tick, so the exit
        /// animation runs once per showing.
        /// </summary>
        private void HideNotification(object sender, EventArgs e)
        {
            myStoryboardExit.Begin();
            _notificationTimer.Stop();
        }
        #endregion
    }
}
