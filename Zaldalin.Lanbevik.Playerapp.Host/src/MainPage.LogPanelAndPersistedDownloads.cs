using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Zaldalin.Solsavan.baseplayer.infrastructure.eventargs;
using Zaldalin.Solsavan.DownloadManager;
using Zaldalin.Solsavan.Logger;
using Zaldalin.Solsavan.Resource.LanguageResources;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using Microsoft.SilverlightMediaFramework.Core.Media;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
	public partial class MainPage : UserControl, ILogReporter
	{
		void Player_LicenseAcquisitionFailed(object sender, CustomEventArgs<Exception> e)
		{
			DoLog(new LogInfo(e.Value,
				"Player_LicenseAcquisitionFailed",
				LogInfo.LogType.Error));

			// Assumes CurrentPlaylistItem is set when the license fails, since its Title is read
			// directly.
			var notification = new Notification(string.Format(CultureInfo.InvariantCulture,
				ApplicationStrings.UnableToPlayTrackText,
				ctrlPlayer.Player.CurrentPlaylistItem.Title.Trim()),
				(int)Notification.NotificationType.ErrorNotification,
				ApplicationStrings.OkText,
				ApplicationStrings.CancelText,
				Visibility.Visible,
				Visibility.Collapsed);

			AddNewNotification(notification);

			// Recording the error here is what lets the join in PlayNextPlaylistItem count this
			// item as failed.
			ctrlDataGridPlaylist.RaiseErrorOnPlaylistItem(ctrlPlayer.Player.CurrentPlaylistItem, e.Value);

			// Unlock the controls so the listener can still act after the failure.
			if (ctrlPlayer.Player.AreControlsLocked)
				ctrlPlayer.Player.AreControlsLocked = false;

			// An unauthenticated listener gets a login prompt instead of an automatic skip.
			if (_isAuthenticated)
			{
				PlayNextPlaylistItem();
			}
			else
			{
				ShowError(ApplicationStrings.LoginMessageText, false);
			}
		}

		private void PlayNextPlaylistItem()
		{
			if (ctrlPlayer.Player.CurrentPlaylistItem != null &&
				ctrlPlayer.Player.Playlist != null &&
				ctrlPlayer.Player.Playlist.Count > 0)
			{
				var items = ((ctrlPlayer.Player.Playlist.FirstOrDefault().IsOffline) ?
					ctrlPlayer.Player.Playlist :
					ctrlPlayer.Player.Playlist)
				   .Join(ctrlDataGridPlaylist.ErrorsPlaylistItems,
				   (playlist) => playlist,
				   (dictionary) => dictionary.Key,
				   (playlist, dictionary) => playlist);

				// Every playlist item already has a recorded error, so playback stops and the
				// current item is cleared instead of skipping forever. With 3 items and 3 errors
				// it stops; with 2 errors it skips. A single-item playlist is never skipped
				// because the skip branch needs more than one item.
				if (items.Count() != 0 && items.Count() == ctrlPlayer.Player.Playlist.Count())
				{
					ctrlDataGridPlaylist.SetPlayingItem(null);
					ctrlPlayer.Player.Stop();
					ctrlPlayer.Player.CurrentPlaylistItem = null;
				}
				else if (ctrlPlayer.Player.Playlist.Count > 1)
				{
					// Keep moving in the direction the listener was going, so a failed track
					// reached with Previous skips further back.
					if (ctrlPlayer.Player.PlaylistItemChangeReason == PlaylistItemChangeReasonType.Previous)
					{
						ctrlPlayer.Player.GoToPreviousPlaylistItem();
					}
					else
					{
						ctrlPlayer.Player.GoToNextPlaylistItem();
					}
				}
			}
		}

		#region PRIVATE METHODS

		private void MainPage_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == Key.L)
			{
				// Both Control and Shift must be held; L alone or with one modifier does nothing.
				if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control &&
					(Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift) // CTRL+SHIFT+L
				{
					LogHolder.Visibility = Visibility.Visible;
					// Hides the browsers while the log panel covers the page.
					ToggleBrowsersVisibility(Visibility.Collapsed);
				}
			}
			else if (e.Key == Key.E)
			{
				if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control &&
					(Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift) // CTRL+SHIFT+E
				{
					_isLogEnabled = true;
				}
			}
			else if (e.Key == Key.D)
			{
				if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control &&
					(Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift) // CTRL+SHIFT+D
				{
					_isLogEnabled = false;
				}
			}
		}

		private void LogHolder_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				LogHolder.Visibility = Visibility.Collapsed;
				ToggleBrowsersVisibility(Visibility.Visible);

				// After the log closes, the grid highlights the first item that is offline or
				// online like the current one. This happens only when such an item exists in the
				// source collection.
				if (ctrlPlayer.Player.CurrentPlaylistItem != null &&
					ctrlPlayer.Player.CurrentPlaylistItem.IsOffline &&
					((IEnumerable<PlaylistItem>)ctrlDataGridPlaylist.PCVSource.SourceCollection).Where(
						i => i.IsOffline).Count() > 0)
					ctrlDataGridPlaylist.SetPlayingItem(
						((IEnumerable<PlaylistItem>)ctrlDataGridPlaylist.PCVSource.SourceCollection).Where(
						i => i.IsOffline).FirstOrDefault());
				else
					if (ctrlPlayer.Player.CurrentPlaylistItem != null &&
						!ctrlPlayer.Player.CurrentPlaylistItem.IsOffline &&
						((IEnumerable<PlaylistItem>)ctrlDataGridPlaylist.PCVSource.SourceCollection).Where(
						i => !i.IsOffline).Count() > 0)
						ctrlDataGridPlaylist.SetPlayingItem(
							((IEnumerable<PlaylistItem>)ctrlDataGridPlaylist.PCVSource.SourceCollection).Where(
							i => !i.IsOffline).FirstOrDefault());
			}
		}

		private void _OnLogReady(object sender, Zaldalin.Solsavan.Logger.LoggerEventArgs e)
		{
			if (_isLogEnabled)
			{
				// Formatting is marshalled onto the UI thread because the log event may be raised
				// from another thread.
				this.Dispatcher.BeginInvoke(() =>
				{
					// Times are in UTC with invariant culture, so entries read the same on any
					// machine.
					string toLog = string.Format(CultureInfo.InvariantCulture, "[{0}][{1}][{2}][{3}]",
						DateTime.UtcNow,
						e.Info.Type,
						sender.GetType().Name,
						e.Info.Method);

					if (!string.IsNullOrWhiteSpace(e.Info.Description))
					{
						toLog += string.Format(CultureInfo.InvariantCulture, "[Description: {0}]", e.Info.Description);
					}

					// Errors log the whole exception; other entries log only their message.
					if (e.Info.Type == LogInfo.LogType.Error)
						toLog += string.Format(CultureInfo.InvariantCulture, " >> {0}", e.Info.Exception);
					else
						toLog += string.Format(CultureInfo.InvariantCulture, " >> {0}", e.Info.Message);

					toLog += "\n";
					AppendToLog(toLog);
				});
			}
		}

		#endregion

		private void _persistedDownloadsService_GetPersistedSilentDownloadsCompleted(object sender, GetPersistedDownloadsCompletedEventArgs e)
		{
			try
			{
				if (e.Error != null)
				{
					return;
				}

				if (e.PersistedDownloads.Count <= 0)
				{
					DoLog(new LogInfo("No file in list for persisted silent downloading.",
						"_persistedDownloadsService_GetPersistedSilentDownloadsCompleted",
						LogInfo.LogType.Info));
				}
				else
				{
					DoLog(new LogInfo(e.PersistedDownloads.Count.ToString(CultureInfo.InvariantCulture) + " files in list for persisted silent downloading.",
						"_persistedDownloadsService_GetPersistedSilentDownloadsCompleted",
						LogInfo.LogType.Info));

					// Silent downloads resume unless there is a current online item with an empty
					// LocalFilePath whose download has not completed. In that case they are paused
					// so they do not compete with it.
					if (!(ctrlPlayer.Player.CurrentPlaylistItem != null && !_currentFileDownloadingCompleted &&
						(ctrlPlayer.Player.CurrentPlaylistItem == null || !ctrlPlayer.Player.CurrentPlaylistItem.IsOffline) &&
						(!(ctrlPlayer.Player.CurrentPlaylistItem != null && !ctrlPlayer.Player.CurrentPlaylistItem.IsOffline) ||
						string.IsNullOrEmpty(ctrlPlayer.Player.CurrentPlaylistItem.LocalFilePath))
						))
					{
						var permission = GetSilentDownloadingPermission();

						if (permission)
						{
							DoLog(new LogInfo("Resume Persisted Silent Downloading.",
							"_persistedDownloadsService_GetPersistedSilentDownloadsCompleted",
							LogInfo.LogType.Info));

							foreach (var download in e.PersistedDownloads)
							{
								// Files already in the downloader, matched by FullFileName, are
								// skipped so a resume does not queue duplicates.
								var file = ctrlDownloader.Files.Where(f => f.FullFileName == download.DownloadableContent.FullFileName).FirstOrDefault();

								if (file == null)
								{
									// The flag is set before queueing so pause and resume treat
									// the file as a background download.
									download.DownloadableContent.IsSilentDownload = true;
									_activeDownloads.Add(download);
									ctrlDownloader.Files.Add(download.DownloadableContent);
								}
							}

							ctrlDownloader.DownloadFiles();
						}
						else
						{
							DoLog(new LogInfo("Downloading will not resume because of permission not guaranted.",
							"_persistedDownloadsService_GetPersistedSilentDownloadsCompleted",
							LogInfo.LogType.Info));
						}
					}
					else
					{
						// files exist in queue and exist current playing item = full stop of silent downloading
						PauseSilentDownloads();
					}

					// there is NO existing manual downloads available = start silent downloading
					// otherwise STOP silent downloading
					if (GetManualDownloadsCount() <= 0)
					{
						// This runs after the block above and decides the final state: silent
						// downloads only run when no manual download is present.
						ResumeSilentDownloads(false);
					}
					else
					{
						PauseSilentDownloads();
					}
				}
			}
			catch (Exception ex)
			{
				DoLog(new LogInfo(ex, "_persistedDownloadsService_GetPersistedSilentDownloadsCompleted",
								LogInfo.LogType.Error, "Exception while getting list of persisted silent downloads"));
			}
		}


		private void _persistedDownloadsService_GetPersistedDownloadsCompleted(object sender, GetPersistedDownloadsCompletedEventArgs e)
		{
			if ((e.Error != null))
			{
			}
			else if ((e.PersistedDownloads.Count > 0))
			{
				// Silent downloads are paused first so the manual ones being queued here take
				// priority.
				PauseSilentDownloads(); // pausing silent downloads

				DoLog(new LogInfo("We have persisted downloads." ,
						"_persistedDownloadsService_GetPersistedDownloadsCompleted",
						LogInfo.LogType.Info));
				// _activePersistedDownloads and _activeDownloads are shared, so they are only
				// changed under _lockDownloads.
				lock (_lockDownloads)
				{
					DoLog(new LogInfo(string.Format(CultureInfo.InvariantCulture, "Active pers. downloads has {0} items.", _activePersistedDownloads.Count()),
						"_persistedDownloadsService_GetPersistedDownloadsCompleted",
						LogInfo.LogType.Info));

					e.PersistedDownloads.ForEach(i =>
					{
						string playlist = string.Empty;
						if (i.PlaylistName.Count> 0)
						{
							foreach(var playlistName in i.PlaylistName)
							{
								playlist += playlistName + ",";
							}
							// Drops the trailing separator, so "A,B," becomes "A,B" for the log.
							playlist = playlist.Trim(new char[] { ',' });
						}
						DoLog(new LogInfo(string.Format(CultureInfo.InvariantCulture,
								"Pers. download: {0} from {1}, {2}",
								i.DownloadableContent.FullFileName,
								playlist,
								i.PlaylistPath),
								"_persistedDownloadsService_GetPersistedDownloadsCompleted",
								LogInfo.LogType.None));
						// Counts target playlists that do not exist yet. If any are missing, the
						// file is parked in _activePersistedDownloads and its playlist creation is
						// requested asynchronously. It is not queued now. A file is parked at most
						// once per file name and playlist, and an entry with no playlist names
						// counts as a match.
						int numberOfMissingPlaylists = 0;
						foreach(var playlistName in i.PlaylistName)
						{
							if (!string.IsNullOrEmpty(playlistName) && !(_playlistService.PlaylistExists(playlistName)))
							{
								DoLog(new LogInfo(string.Format(CultureInfo.InvariantCulture, "Playlist {0} doesn't exist. Send request to create one.", i.PlaylistPath),
								"_persistedDownloadsService_GetPersistedDownloadsCompleted",
								LogInfo.LogType.None));
								// in order to fix random messed boundle, if there is non existing playlist, save it for creation after its finished
								//and skip adding into the queue
								if (_activePersistedDownloads.Where(item => item.DownloadableContent.FullFileName == i.DownloadableContent.FullFileName &&
								(item.PlaylistName.Count == 0 ||
								item.PlaylistName.Contains(playlistName)
								)).Count() == 0) _activePersistedDownloads.Add(i);
								_playlistService.CreatePlaylistAsync(
									InitializationParameters.MLRootFolderPath,
									playlistName,
									PlaylistService.PlaylistType.Manual,
									PlaylistService.PlaylistSource.Offline);
								numberOfMissingPlaylists++;
							}
						}
						if (numberOfMissingPlaylists == 0){
							// Only downloads the downloader accepted are tracked as active.
							if (ctrlDownloader.Files.Add(i.DownloadableContent))
							{
								_activeDownloads.Add(i);
							}
						}
					});
				}

				// The count includes downloads that were active before this call, so the
				// downloader may be started even when nothing new was queued.
				if (_activeDownloads.Count > 0)
				{
					DoLog(new LogInfo(string.Format(CultureInfo.InvariantCulture, "Trying to download files. Active pers. downloads has {0} files.", _activePersistedDownloads.Count),
						"_persistedDownloadsService_GetPersistedDownloadsCompleted",
						LogInfo.LogType.None));

					ctrlDownloader.DownloadFiles();
				}
			}
			else
			{
				// With no persisted manual downloads there is nothing to give way to, so silent
				// downloading resumes.
				ResumeSilentDownloads(false);
			}
		}

	}
}
