/*
 * Turns command strings from the page into typed events. Parse reads the XML and looks the element
 * name up in the handler table built in the constructor. It holds the playing and downloading
 * kinds back until sign-in or an active trial allows them, then hands the command to Run. Run
 * either calls the handler at once or appends the command to CommandParsingQueue, and starts the
 * queue only when it was empty. Each handler builds its arguments inside Raise, so an unreadable
 * body becomes a log entry (or an event carrying the error) rather than an exception to the
 * caller. When the trial state is not known, an asynchronous request is made, and its callback may
 * run the command later.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Zaldalin.Solsavan.CustomTreeView;
using Zaldalin.Solsavan.Logger;
using Advertisement = Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects.Advertisement;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Services
{
    /// <summary>
    /// Reads the commands the portal page sends (window.external.notify) and the command files
    /// hold, and raises the event of each. A command is an XML element whose name is its kind and
    /// whose child elements are its data, on one line, e.g.
    /// &lt;Play&gt;&lt;Track&gt;&lt;TrackId&gt;7&lt;/TrackId&gt;&lt;Title&gt;..&lt;/Title&gt;...&lt;/Track&gt;&lt;/Play&gt;
    /// (Track as in XmlParsingService). Kinds and data: Play, Queue (a Track); PlayAll, QueueAll,
    /// RadioPlayAll (Tracks); Radio (Title, TrackId); Download (PlaylistName, a Track);
    /// DownloadPlaylist (PlaylistName, Tracks); AddSharelist (a Node as in the playlist tree);
    /// DeleteSharelist, UpdateSharelist (SharelistId, NodeType); RenameSharelist (SharelistId,
    /// NewSharelistTitle, OldSharelistTitle); LinkVisited (Title, Url, Type); SiteMapInfo (Link
    /// elements with Title and Url); AdRefresh (Advertisement elements with Region, Height, Width
    /// and Argument Name/Token attributes); BrokenSession (ErrorCode, ErrorMessage, Redirect);
    /// OpenUrl (Url); TrialPeriodResponse (Status, ReminingDays, Message); and, with no data,
    /// SignInRequired, DataFormSubmitted, DataFormCanceled, Back, Forward, BrowserRefresh,
    /// PlayerSearch, Signup, Signin.
    /// Play, PlayAll, RadioPlayAll and Radio wait in CommandParsingQueue, one at a time, until
    /// their handler removes them. The commands that play or download music need a signed-in user
    /// or a running trial, which is asked of the trial server when not known.
    /// </summary>
    public class CommandParsingService : ILogReporter
    {
        /// <summary>
        /// Kinds checked against sign-in or trial state in Parse; compared ignoring case like the
        /// handler table, so "play" is held back as well as "Play".
        /// </summary>
        private static readonly string[] AccountCommands = { "Play", "Queue", "PlayAll", "QueueAll", "RadioPlayAll", "Radio", "Download", "DownloadPlaylist" };
        /// <summary>
        /// Every kind here is also an account command; any kind not listed runs straight from Run
        /// without touching the queue.
        /// </summary>
        private static readonly string[] QueuedCommands = { "Play", "PlayAll", "RadioPlayAll", "Radio" };
        /// <summary>
        /// AskTrial appends InitializationParameters.Source and MachineId directly to this string,
        /// with nothing placed between them.
        /// </summary>
        public const string TrialUrl = "http://portal.example/trialPeriod.do?ver=VS.2013.08.07.002";

        private readonly string _path;
        /// <summary>
        /// Maps each command name to the handler that reads its data and raises its event; its keys
        /// are the only names Parse accepts.
        /// </summary>
        private readonly Dictionary<string, Action<CommandDescriptor>> _commands;

        /// <summary>
        /// Index 0 is the command being handled; it stays there until a listener removes it with
        /// RemoveFromCommandParsingQueue.
        /// </summary>
        public List<CommandDescriptor> CommandParsingQueue { get; private set; }

        public event EventHandler SignInRequired;
        public event EventHandler ShowTrialMessage;
        public event EventHandler ParsePlayAllCommandStarted;
        public event EventHandler ParseBrowserRefreshCommandCompleted;
        public event EventHandler ParseBackCommandCompleted;
        public event EventHandler ParseForwardCommandCompleted;
        public event EventHandler ParsePlayerSearchCommandCompleted;
        public event EventHandler ParseDataFormSubmittedCommandCompleted;
        public event EventHandler ParseDataFormCanceledCommandCompleted;
        public event EventHandler<ParsePlayCommandCompletedEventArgs> ParsePlayCommandCompleted;
        public event EventHandler<ParseQueueCommandCompletedEventArgs> ParseQueueCommandCompleted;
        public event EventHandler<ParsePlayAllCommandCompletedEventArgs> ParsePlayAllCommandCompleted;
        public event EventHandler<ParseRadioPlayAllCommandCompletedEventArgs> ParseRadioPlayAllCommandCompleted;
        public event EventHandler<ParseQueueAllCommandCompletedEventArgs> ParseQueueAllCommandCompleted;
        public event EventHandler<ParseDownloadCommandCompletedEventArgs> ParseDownloadCommandCompleted;
        public event EventHandler<ParseDownloadPlaylistCommandCompletedEventArgs> ParseDownloadPlaylistCommandCompleted;
        public event EventHandler<ParseBrokenSessionCommandCompletedEventArgs> ParseBrokenSessionCommandCompleted;
        public event EventHandler<ParseAdRefreshCommandCompletedEventArgs> ParseAdRefreshCommandCompleted;
        public event EventHandler<TrialPeriodResultFoundEventArgs> TrialPeriodResultFound;
        public event EventHandler<ParseLinkVisitedCommandCompletedEventArgs> ParseLinkVisitedCommandCompleted;
        public event EventHandler<ParseSiteMapInfoCommandCompletedEventArgs> ParseSiteMapInfoCommandCompleted;
        public event EventHandler<ParseRadioCommandCompletedEventArgs> ParseRadioCommandCompleted;
        public event EventHandler<ParseSignupCommandCompletedEventArgs> ParseSignupCommandCompleted;
        public event EventHandler<ParseSigninCommandCompletedEventArgs> ParseSigninCommandCompleted;
        public event EventHandler<ParseAddSharelistCommandCompletedEventArgs> ParseAddSharelistCommandCompleted;
        public event EventHandler<ParseUpdateDeleteSharelistCommandCompletedEventArgs> ParseDeleteSharelistCommandCompleted;
        public event EventHandler<ParseUpdateDeleteSharelistCommandCompletedEventArgs> ParseUpdateSharelistCommandCompleted;
        public event EventHandler<ParseRenameSharelistCommandCompletedEventArgs> ParseRenameSharelistCommandCompleted;
        public event EventHandler<OpenUrlEventArgs> OnOpenUrl;
        public event EventHandler<LoggerEventArgs> OnLogReady;

        /// <param name="path">The library folder, where downloaded playlists are kept.</param>
        public CommandParsingService(string path)
        {
            _path = path;
            CommandParsingQueue = new List<CommandDescriptor>();
            // Names match without regard to case, so an element named play finds the Play handler.
            // Play, PlayAll, RadioPlayAll and BrokenSession pass a factory for failed reads, so
            // their event still fires, carrying the exception. The other handlers that use Raise
            // only log when their data cannot be read.
            _commands = new Dictionary<string, Action<CommandDescriptor>>(StringComparer.OrdinalIgnoreCase)
            {
                { "Play", c => Raise(ParsePlayCommandCompleted, () => new ParsePlayCommandCompletedEventArgs(c, XmlParsingService.ParseTrack(c.Data.Element("Track"))), e => new ParsePlayCommandCompletedEventArgs(e)) },
                { "Queue", c => Raise(ParseQueueCommandCompleted, () => new ParseQueueCommandCompletedEventArgs(c, XmlParsingService.ParseTrack(c.Data.Element("Track"))), null) },
                { "PlayAll", c => { ParsePlayAllCommandStarted.IfNotNull(h => h(this, EventArgs.Empty)); Raise(ParsePlayAllCommandCompleted, () => new ParsePlayAllCommandCompletedEventArgs(c, Tracks(c.Data)), e => new ParsePlayAllCommandCompletedEventArgs(e)); } },
                { "QueueAll", c => Raise(ParseQueueAllCommandCompleted, () => new ParseQueueAllCommandCompletedEventArgs(c, Tracks(c.Data)), null) },
                { "RadioPlayAll", c => Raise(ParseRadioPlayAllCommandCompleted, () => new ParseRadioPlayAllCommandCompletedEventArgs(c, Tracks(c.Data)), e => new ParseRadioPlayAllCommandCompletedEventArgs(e)) },
                { "Radio", c => Raise(ParseRadioCommandCompleted, () => new ParseRadioCommandCompletedEventArgs(c, new List<string> { V(c, "Title"), V(c, "TrackId") }), null) },
                { "Download", c => Raise(ParseDownloadCommandCompleted, () => new ParseDownloadCommandCompletedEventArgs(c, ToDownload(XmlParsingService.ParseTrack(c.Data.Element("Track"))), PlaylistName(c), PlaylistFile(c)), null) },
                { "DownloadPlaylist", c => Raise(ParseDownloadPlaylistCommandCompleted, () => new ParseDownloadPlaylistCommandCompletedEventArgs(c, PlaylistName(c), PlaylistFile(c), new ObservableCollection<PlaylistItem>(Tracks(c.Data).Select(ToDownload))), null) },
                { "AddSharelist", c => Raise(ParseAddSharelistCommandCompleted, () => new ParseAddSharelistCommandCompletedEventArgs(c, DynamicPlaylistService.ParseNode(c.Data.Element("Node"), 0)), null) },
                { "DeleteSharelist", c => Raise(ParseDeleteSharelistCommandCompleted, () => new ParseUpdateDeleteSharelistCommandCompletedEventArgs(c, V(c, "SharelistId"), (TreeItem.Type)Enum.Parse(typeof(TreeItem.Type), V(c, "NodeType"))), null) },
                { "UpdateSharelist", c => Raise(ParseUpdateSharelistCommandCompleted, () => new ParseUpdateDeleteSharelistCommandCompletedEventArgs(c, V(c, "SharelistId"), (TreeItem.Type)Enum.Parse(typeof(TreeItem.Type), V(c, "NodeType"))), null) },
                { "RenameSharelist", c => Raise(ParseRenameSharelistCommandCompleted, () => new ParseRenameSharelistCommandCompletedEventArgs(c, V(c, "SharelistId"), V(c, "NewSharelistTitle"), V(c, "OldSharelistTitle")), null) },
                { "LinkVisited", c => Raise(ParseLinkVisitedCommandCompleted, () => new ParseLinkVisitedCommandCompletedEventArgs(c, new List<string> { V(c, "Title"), V(c, "Url"), V(c, "Type") }), null) },
                { "SiteMapInfo", c => Raise(ParseSiteMapInfoCommandCompleted, () => new ParseSiteMapInfoCommandCompletedEventArgs(c, c.Data.Elements("Link").Select(l => new LinkVisited { Title = (string)l.Element("Title"), Url = (string)l.Element("Url") }).ToList()), null) },
                { "AdRefresh", c => Raise(ParseAdRefreshCommandCompleted, () => new ParseAdRefreshCommandCompletedEventArgs(c, c.Data.Elements("Advertisement").Select(ToAdvertisement).ToList()), null) },
                { "BrokenSession", c => Raise(ParseBrokenSessionCommandCompleted, () => new ParseBrokenSessionCommandCompletedEventArgs(new ApplicationAuthRelNotice { ErrorCode = V(c, "ErrorCode"), ErrorMessage = V(c, "ErrorMessage"), Redirect = string.IsNullOrEmpty(V(c, "Redirect")) ? null : new Uri(V(c, "Redirect")) }), e => new ParseBrokenSessionCommandCompletedEventArgs(e)) },
                { "OpenUrl", c => Raise(OnOpenUrl, () => new OpenUrlEventArgs(c, new Uri(V(c, "Url"))), null) },
                { "TrialPeriodResponse", c => Raise(TrialPeriodResultFound, () => new TrialPeriodResultFoundEventArgs(ReadTrial(c.Data)), null) },
                { "Signup", c => Raise(ParseSignupCommandCompleted, () => new ParseSignupCommandCompletedEventArgs(c), null) },
                { "Signin", c => Raise(ParseSigninCommandCompleted, () => new ParseSigninCommandCompletedEventArgs(c), null) },
                { "SignInRequired", c => SignInRequired.IfNotNull(h => h(this, EventArgs.Empty)) },
                { "DataFormSubmitted", c => ParseDataFormSubmittedCommandCompleted.IfNotNull(h => h(this, EventArgs.Empty)) },
                { "DataFormCanceled", c => ParseDataFormCanceledCommandCompleted.IfNotNull(h => h(this, EventArgs.Empty)) },
                { "Back", c => ParseBackCommandCompleted.IfNotNull(h => h(this, EventArgs.Empty)) },
                { "Forward", c => ParseForwardCommandCompleted.IfNotNull(h => h(this, EventArgs.Empty)) },
                { "BrowserRefresh", c => ParseBrowserRefreshCommandCompleted.IfNotNull(h => h(this, EventArgs.Empty)) },
                { "PlayerSearch", c => ParsePlayerSearchCommandCompleted.IfNotNull(h => h(this, EventArgs.Empty)) }
            };
        }

        #region Parse

        /// <summary>
        /// Reads a command and raises its event. Returns false when the command needs a signed-in
        /// user and the trial is over; an empty, unreadable or unknown command is refused (logged,
        /// nothing raised).
        /// </summary>
        public bool Parse(string command, bool isVisibleMyLanbevik, TrialPeriodResponse trialPeriodResponse)
        {
            CommandDescriptor descriptor;
            try
            {
                // XElement.Parse throws on empty or malformed text, and the catch below turns that
                // into a log entry; LocalName ignores any namespace on the element.
                XElement data = XElement.Parse(command);
                descriptor = new CommandDescriptor { Name = data.Name.LocalName, Data = data };
            }
            catch (Exception e)
            {
                DoLog(new LogInfo(e, "Parse", LogInfo.LogType.Error, "Command refused: " + command));
                // True is returned for every refusal here, because false is returned only when an
                // account command meets a trial that is not active.
                return true;
            }
            if (!_commands.ContainsKey(descriptor.Name))
            {
                DoLog(new LogInfo("Unknown command refused: " + descriptor.Name, "Parse", LogInfo.LogType.Error));
                return true;
            }
            // The check applies only when isVisibleMyLanbevik is false; for example, Play with
            // false and a null trialPeriodResponse goes to AskTrial and returns true before
            // anything runs.
            if (!isVisibleMyLanbevik && AccountCommands.Contains(descriptor.Name, StringComparer.OrdinalIgnoreCase))
            {
                // Null means the trial state is not known yet; the command waits for the server's
                // answer instead of being refused.
                if (trialPeriodResponse == null)
                {
                    AskTrial(descriptor);
                    return true;
                }
                // Any status other than Tiral_Active returns false without running the command or
                // raising any event.
                if (trialPeriodResponse.Status != TrialPeriodResponse.TrialPeriodResponseStatus.Tiral_Active)
                {
                    return false;
                }
                // With an active trial, the message event is raised every time an account command
                // passes, just before the command runs.
                ShowTrialMessage.IfNotNull(h => h(this, EventArgs.Empty));
            }
            Run(descriptor);
            return true;
        }

        /// <summary>
        /// Non-queued kinds go straight to their handler. Queued kinds are appended, and start only
        /// if they became the sole entry. For example, a Play arriving on an empty queue makes the
        /// count 1 and runs at once. A PlayAll arriving while that Play is still the head makes the
        /// count 2 and waits.
        /// </summary>
        private void Run(CommandDescriptor descriptor)
        {
            if (!QueuedCommands.Contains(descriptor.Name, StringComparer.OrdinalIgnoreCase))
            {
                _commands[descriptor.Name](descriptor);
                return;
            }
            CommandParsingQueue.Add(descriptor);
            if (CommandParsingQueue.Count == 1)
            {
                ProcessCommandParsingQueue();
            }
        }

        /// <summary>
        /// Asks the trial server whether the trial runs; the command runs only if it does.
        /// </summary>
        private void AskTrial(CommandDescriptor descriptor)
        {
            // A fresh RequestsService is made for each call, and the completion handler is
            // attached before Get is called.
            var request = new RequestsService();
            request.GetResponseCompleted += (s, e) =>
            {
                TrialPeriodResponse trial = null;
                try
                {
                    // Rethrowing the transport error sends it through the same catch as a parse
                    // failure, so both end with trial still null.
                    if (e.Error != null) throw e.Error;
                    // The answer is read with ReadTrial, which expects the same Status,
                    // ReminingDays and Message elements as the TrialPeriodResponse command.
                    trial = ReadTrial(XElement.Parse(e.Response));
                    TrialPeriodResultFound.IfNotNull(h => h(this, new TrialPeriodResultFoundEventArgs(trial)));
                }
                catch (Exception ex)
                {
                    DoLog(new LogInfo(ex, "AskTrial", LogInfo.LogType.Error, "The trial server did not answer."));
                }
                // Trial stays null on any failure, so a server that fails or sends unreadable text
                // leads to SignInRequired, just like an inactive trial.
                if (trial != null && trial.Status == TrialPeriodResponse.TrialPeriodResponseStatus.Tiral_Active)
                {
                    ShowTrialMessage.IfNotNull(h => h(this, EventArgs.Empty));
                    // The callback calls Run rather than Parse, so the account check is not
                    // repeated for this command.
                    Run(descriptor);
                }
                else
                {
                    SignInRequired.IfNotNull(h => h(this, EventArgs.Empty));
                }
            };
            request.Get(TrialUrl + InitializationParameters.Source + InitializationParameters.MachineId, string.Empty);
        }

        /// <summary>
        /// Runs the command at the head of the queue.
        /// </summary>
        public void ProcessCommandParsingQueue()
        {
            // The head's handler runs without being removed, so calling this twice before a
            // removal runs the same command again.
            if (CommandParsingQueue.Count > 0)
            {
                _commands[CommandParsingQueue[0].Name](CommandParsingQueue[0]);
            }
        }

        public void RemoveFromCommandParsingQueue(int index)
        {
            // Only the upper bound is checked; a negative index reaches RemoveAt, which throws
            // ArgumentOutOfRangeException.
            if (index < CommandParsingQueue.Count)
            {
                CommandParsingQueue.RemoveAt(index);
            }
        }

        /// <summary>
        /// Drops the commands waiting (at sign-out).
        /// </summary>
        public void ClearCommandHandlers()
        {
            // Only the waiting commands are dropped; no event subscriptions are touched.
            CommandParsingQueue.Clear();
        }

        /// <summary>
        /// The tracks of a radio answer (portal's albumDetail.do?action=getRadioForTrack).
        /// </summary>
        public void ParseRadioAllItemsCommand(string response)
        {
            // This path bypasses Parse: there is no account check and no queue. The descriptor is
            // named RadioPlayAll so listeners see the same shape as the page's command, and an
            // unreadable response still raises the event with the error.
            Raise(ParseRadioPlayAllCommandCompleted, () =>
            {
                XElement data = XElement.Parse(response);
                // Tracks uses Descendants, so Track elements count at any depth of the response.
                return new ParseRadioPlayAllCommandCompletedEventArgs(new CommandDescriptor { Name = "RadioPlayAll", Data = data }, Tracks(data));
            }, e => new ParseRadioPlayAllCommandCompletedEventArgs(e));
        }

        public SignInResponse ParseSigninResponse(string response)
        {
            return ReadSignInResponse(response);
        }

        #endregion

        #region Readers

        /// <summary>
        /// The account server's SignInResponse: Status (success or error), ErrorCode, ErrorMessage,
        /// AuthId, Username, FlagImageUrl, CountryDisplayName, IsAvailable, IsInvitationRequired,
        /// RedirectUrl.
        /// </summary>
        public static SignInResponse ReadSignInResponse(string response)
        {
            // Malformed text throws here and is not caught, so callers of ReadSignInResponse and
            // ParseSigninResponse receive the exception.
            XElement r = XElement.Parse(response);
            Func<string, string> v = name => (string)r.Element(name);
            // Three-state flags: a missing element gives null, the exact text "true" gives true,
            // and anything else (including "True") gives false.
            Func<string, bool?> b = name => v(name) == null ? (bool?)null : v(name) == "true";
            return new SignInResponse
            {
                Status = string.Equals(v("Status"), "success", StringComparison.OrdinalIgnoreCase) ? SignInResponse.SignInResponseStatus.Success : SignInResponse.SignInResponseStatus.Fail,
                ErrorCode = v("ErrorCode"),
                ErrorMessage = v("ErrorMessage"),
                AuthId = v("AuthId"),
                Username = v("Username"),
                FlagImageUrl = string.IsNullOrEmpty(v("FlagImageUrl")) ? null : new Uri(v("FlagImageUrl")),
                CountryDisplayName = v("CountryDisplayName"),
                UserIP = v("UserIP"),
                IsAvailable = b("IsAvailable"),
                IsInvitationRequired = b("IsInvitationRequired"),
                RedirectUrl = string.IsNullOrEmpty(v("RedirectUrl")) ? null : new Uri(v("RedirectUrl"))
            };
        }

        private static TrialPeriodResponse ReadTrial(XElement t)
        {
            // Status is parsed ignoring case. A missing Status element passes null to Enum.Parse
            // and throws; so does an unknown name. A missing ReminingDays gives 0, while
            // non-numeric text throws from the int? cast. Callers catch these failures in Raise or
            // in AskTrial.
            return new TrialPeriodResponse
            {
                Status = (TrialPeriodResponse.TrialPeriodResponseStatus)Enum.Parse(typeof(TrialPeriodResponse.TrialPeriodResponseStatus), (string)t.Element("Status"), true),
                ReminingDays = (int?)t.Element("ReminingDays") ?? 0,
                Message = (string)t.Element("Message")
            };
        }

        /// <summary>
        /// A missing element gives an empty string, so handlers never pass null for these fields;
        /// for example, Radio with no TrackId sends "".
        /// </summary>
        private static string V(CommandDescriptor c, string name)
        {
            return (string)c.Data.Element(name) ?? string.Empty;
        }

        /// <summary>
        /// The constructor enumerates the Select at once, so one Track that ParseTrack cannot read
        /// fails the whole list.
        /// </summary>
        private static ObservableCollection<PlaylistItem> Tracks(XElement data)
        {
            return new ObservableCollection<PlaylistItem>(data.Descendants("Track").Select(XmlParsingService.ParseTrack));
        }

        /// <summary>
        /// Download and DownloadPlaylist both fall back to PlaylistService.MediaLibrary when
        /// PlaylistName is missing or empty.
        /// </summary>
        private static string PlaylistName(CommandDescriptor c)
        {
            return V(c, "PlaylistName").Length > 0 ? V(c, "PlaylistName") : PlaylistService.MediaLibrary;
        }

        /// <summary>
        /// For example, _path Lib and PlaylistName Road give the file Road.qpl inside Lib.
        /// </summary>
        private string PlaylistFile(CommandDescriptor c)
        {
            return Path.Combine(_path, PlaylistName(c) + ".qpl");
        }

        /// <summary>
        /// The item with its file name and the file it is downloaded to in the library folder.
        /// </summary>
        private PlaylistItem ToDownload(PlaylistItem item)
        {
            // Each character listed by GetInvalidFileNameChars becomes '_', so the title A/B gives
            // A_B.wma. A null Title makes Select throw; the calling handler's Raise then logs the
            // failure. The item passed in is changed in place and returned.
            item.Filename = string.Concat(item.Title.Select(ch => Path.GetInvalidFileNameChars().Contains(ch) ? '_' : ch)) + ".wma";
            item.LocalFilePath = Path.Combine(_path, item.Filename);
            return item;
        }

        private static Advertisement ToAdvertisement(XElement a)
        {
            // Region is parsed case-sensitively, and a missing Region throws; Height and Width
            // default to 0 when absent.
            var ad = new Advertisement
            {
                Region = (Advertisement.Regions)Enum.Parse(typeof(Advertisement.Regions), (string)a.Element("Region")),
                Height = (double?)a.Element("Height") ?? 0,
                Width = (double?)a.Element("Width") ?? 0,
                Arguments = new QueryArguments()
            };
            // Each Argument adds its Name attribute as the key and its Token attribute parsed as a
            // ReplaceableTokens name.
            foreach (XElement arg in a.Elements("Argument"))
            {
                ad.Arguments.Add((string)arg.Attribute("Name"), (ReplaceableTokens)Enum.Parse(typeof(ReplaceableTokens), (string)arg.Attribute("Token")));
            }
            return ad;
        }

        #endregion

        /// <summary>
        /// Raises the event with the arguments read; when reading fails, with the error (for the
        /// events that carry one) or only a log entry.
        /// </summary>
        private void Raise<T>(EventHandler<T> handler, Func<T> read, Func<Exception, T> failed) where T : EventArgs
        {
            // Every exception from read ends here, whether from a missing element, Enum.Parse or
            // new Uri. Without a failed factory, the event is skipped and only the log entry
            // remains. With one, listeners receive arguments built from the exception and must
            // check them for it.
            T args;
            try
            {
                args = read();
            }
            catch (Exception e)
            {
                DoLog(new LogInfo(e, "Parse", LogInfo.LogType.Error, "Command data not readable."));
                if (failed == null) return;
                args = failed(e);
            }
            // IfNotNull skips the call when nobody subscribed.
            handler.IfNotNull(h => h(this, args));
        }

        /// <summary>
        /// Log entries are dropped when OnLogReady has no subscribers.
        /// </summary>
        private void DoLog(LogInfo info)
        {
            OnLogReady.IfNotNull(e => e(this, new LoggerEventArgs(info)));
        }
    }
}
