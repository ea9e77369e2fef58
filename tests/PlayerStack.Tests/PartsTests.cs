/*
 * Covers the player's start-up: XML init parameters are read into player settings, authentication
 * settings and a playlist, and a pre-delivery module message starts playback. The notice window,
 * the host control's log and play tooltip, the hyphen text block and the ad region's browser are
 * checked as well. Most tests call Server.Attach before building controls and wait for
 * asynchronous results with Server.RunUntil. Tests that rely on named parts call ApplyTemplate
 * before using them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;
using Xunit;
using Zaldalin.Solsavan.AdvertisementRegion.Controls;
using Zaldalin.Solsavan.Baseplayer.Host.Controls;
using Zaldalin.Solsavan.Baseplayer.Host.Helpers;
using Zaldalin.Solsavan.media.BasePlayer;
using Zaldalin.Solsavan.Resource.LanguageResources;

namespace Player.Tests
{
    /// <summary>
    /// The start-up parameters, the player host and the ad region.
    /// </summary>
    public class PartsTests
    {
        /// <summary>
        /// Several values are percent-encoded and are expected back decoded. The first item sets
        /// its own licence address, aspect ratio and a chapter, while the second has only a source,
        /// so the defaults can be checked.
        /// </summary>
        private const string InitParams = @"<InitParams>
  <PlayerSettings><LAUrl>http%3A%2F%2Flicence.test%2Fla</LAUrl><AutoPlay>false</AutoPlay><AutoLoad>false</AutoLoad>
    <ControlsAutohidePeriod>0</ControlsAutohidePeriod><LogLevel>debug</LogLevel><RetryInterval>00:00:05</RetryInterval></PlayerSettings>
  <AuthenticationSettings><AuthenticationURL>http://cert.test/auth.php</AuthenticationURL><IsSilentAuthEnabled>true</IsSilentAuthEnabled></AuthenticationSettings>
  <PlayList>
    <Item><MediaSource>http%3A%2F%2Fmedia.test%2Fa.mp3</MediaSource><Title>A%20song</Title><IsDRM>true</IsDRM><MediaLAUrl>http://licence.test/a</MediaLAUrl>
      <AspectRatioWidth>1.78</AspectRatioWidth><AspectRatioHeight>1</AspectRatioHeight>
      <Chapters><ChapterItem><Title>Intro</Title><Begin>00:01:00</Begin></ChapterItem></Chapters></Item>
    <Item><MediaSource>http://media.test/b.mp3</MediaSource></Item>
  </PlayList>
</InitParams>";

        [Fact]
        public void TheStartupParametersGiveThePlayerItsSettingsAndPlaylist()
        {
            Server.Attach();
            var player = new SLPlayer();
            // ExtractStartupSettings reads the XML from the params entry of the startup arguments.
            var xml = SLPlayer.ExtractStartupSettings(new StartupEventArgs(new Dictionary<string, string> { { "params", InitParams } }));

            player.InitPlayer(xml);

            var settings = player.SLPlayer_PlayerSettings;
            // The LAUrl value is decoded before becoming a Uri.
            Assert.Equal(new Uri("http://licence.test/la"), settings.LicenseAcquisitionUrl);
            Assert.False(settings.AutoPlay);
            // A ControlsAutohidePeriod of 0 in the parameters comes back as 1.
            Assert.Equal(1u, settings.ControlsAutohidePeriod);
            Assert.Equal(LogLevel.Debug, settings.LogLevel);
            // RetryInterval is parsed as a TimeSpan, 00:00:05 giving 5 seconds.
            Assert.Equal(TimeSpan.FromSeconds(5), player.RetryInterval);
            Assert.Equal(new Uri("http://cert.test/auth.php"), player.SLPlayer_AuthenticationSettings.Url);
            Assert.True(player.SLPlayer_AuthenticationSettings.IsSilentAuthEnabled);
            // Both sources come back as plain addresses, the encoded first one decoded.
            Assert.Equal(new[] { "http://media.test/a.mp3", "http://media.test/b.mp3" }, player.Playlist.Select(i => i.MediaSource.ToString()));
            // The parameters set AutoPlay and AutoLoad false, and no item becomes current.
            Assert.Null(player.CurrentPlaylistItem);
        }

        [Fact]
        public void EachItemKeepsItsOwnLicenceAddressAspectRatioAndChapters()
        {
            IStartupParamsParser parser = new StartupParamsParser();

            var items = parser.ParsePlayListParams(XDocument.Parse(InitParams));

            // The title is decoded, %20 becoming a space.
            Assert.Equal("A song", items[0].Title);
            Assert.True(items[0].IsDRM);
            // MediaLAUrl becomes the item's AuthenticationURL; an item without one has null.
            Assert.Equal(new Uri("http://licence.test/a"), items[0].AuthenticationURL);
            Assert.Null(items[1].AuthenticationURL);
            Assert.Equal(1.78, items[0].AspectRatioWidth);
            // A missing aspect ratio is NaN rather than 0.
            Assert.True(double.IsNaN(items[1].AspectRatioWidth));
            // Chapter begin times are TimeSpans, 00:01:00 giving one minute.
            Assert.Equal(TimeSpan.FromMinutes(1), items[0].Chapters.Single().Begin);
        }

        [Fact]
        public void APlaylistWithNoItemIsRefusedAndShownAsThePlayersError()
        {
            Server.Attach();
            var player = new SLPlayer();

            player.InitPlayer(XDocument.Parse("<InitParams><PlayList /></InitParams>"));

            // An empty PlayList leaves the playlist empty and sets ErrorText to the message the
            // player shows.
            Assert.Equal("Playlist does not contain items.", player.ErrorText);
            Assert.Empty(player.Playlist);
        }

        [Fact]
        public void ThePreDeliveryModulesMessageStartsThePlaylist()
        {
            Server.Attach();
            // A temporary file gives the item a local media source to open.
            var file = System.IO.Path.GetTempFileName();
            var player = new SLPlayer();
            // The template is applied before InitPlayer, so the notice window part exists.
            player.ApplyTemplate();
            // ListenPredeliveryModule turns on listening under ReceiverName for messages from the
            // module.
            player.InitPlayer(XDocument.Parse("<InitParams><PlayerSettings><ListenPredeliveryModule>true</ListenPredeliveryModule><ReceiverName>test-receiver</ReceiverName></PlayerSettings>"
                + "<PlayList><Item><MediaSource>" + new Uri(file).AbsoluteUri + "</MediaSource></Item></PlayList></InitParams>"));
            // Before the message arrives, the playlist is held but not started.
            Assert.Null(player.CurrentPlaylistItem);

            // A license_delivered message is answered with a reply of the same type and makes the
            // first item current.
            var response = System.Windows.Messaging.LocalMessageReceiver.Deliver("test-receiver", "<Root><Type>license_delivered</Type><Message></Message></Root>");

            Assert.Contains("<Type>license_delivered</Type>", response);
            Assert.Same(player.Playlist[0], player.CurrentPlaylistItem);
            // An error message without a Message element gets no answer, and the notice window
            // ends in NoticeHidden.
            Assert.Null(System.Windows.Messaging.LocalMessageReceiver.Deliver("test-receiver", "<Root><Type>error</Type></Root>"));
            var notice = (Control)player.FindName("NoticeWindowElement");
            Assert.True(Server.RunUntil(() => VisualStateManager.GetStateHistory(notice).LastOrDefault() == "NoticeHidden"));
            // No item is left current before the temporary file is deleted.
            player.GoToPlaylistItem((PlaylistItem)null);
            System.IO.File.Delete(file);
        }

        [Fact]
        public void WithoutItsTemplateThePlayerStillTakesItsPlaylistAndAnswersThePreDeliveryModule()
        {
            Server.Attach();
            var player = new SLPlayer();

            player.InitPlayer(XDocument.Parse("<InitParams><PlayerSettings><ListenPredeliveryModule>true</ListenPredeliveryModule><ReceiverName>untemplated-receiver</ReceiverName></PlayerSettings>"
                + "<PlayList><Item><MediaSource>http://media.test/a.mp3</MediaSource></Item></PlayList></InitParams>"));

            // Without ApplyTemplate, the playlist is still taken and no error is set.
            Assert.Single(player.Playlist);
            Assert.Equal(string.Empty, player.ErrorText);
            // An error-type message with a Message element is answered license_delivered; without
            // Message there is no answer, as in the templated case.
            Assert.Contains("<Type>license_delivered</Type>", System.Windows.Messaging.LocalMessageReceiver.Deliver("untemplated-receiver", "<Root><Type>error</Type><Message>none</Message></Root>"));
            Assert.Null(System.Windows.Messaging.LocalMessageReceiver.Deliver("untemplated-receiver", "<Root><Type>error</Type></Root>"));
        }

        [Fact]
        public void ANoticeHiddenBeforeItsTemplateIsAppliedStaysHidden()
        {
            Server.Attach();
            var notice = new NoticeWindow();
            var states = VisualStateManager.GetStateHistory(notice);

            // Show and then Hide, both before the template exists.
            notice.Show("Please wait.");
            notice.Hide();
            notice.ApplyTemplate();

            // Once the template is applied, the queued states play out: Spins from Show, and the
            // last Notice state is NoticeHidden, so the Hide is not lost.
            Assert.True(Server.RunUntil(() => states.Contains("Spins")));
            Assert.Equal("NoticeHidden", states.Last(s => s.StartsWith("Notice")));
        }

        [Fact]
        public void TheHostExposesItsPlayerAndTheTooltipFollowsThePlayState()
        {
            Server.Attach();
            var file = System.IO.Path.GetTempFileName();
            var host = new BasePlayerHostControl();
            string logged = null;
            // OnLogReady carries the player's log messages; the load message text is compared
            // exactly.
            host.OnLogReady += (s, e) => logged = e.Info.Message;

            // The host and player templates are applied first so the player and its PlayElement
            // exist.
            host.ApplyTemplate();
            host.Player.ApplyTemplate();
            // Default settings, then InitPlayer without parameters, then a one-item playlist of 30
            // seconds pointing at the temporary file.
            host.Player.SLPlayer_PlayerSettings = new PlayerSettings();
            host.Player.InitPlayer();
            host.Player.Playlist = new System.Collections.ObjectModel.ObservableCollection<PlaylistItem> { new PlaylistItem { MediaSource = new Uri(file), Duration = TimeSpan.FromSeconds(30) } };

            Assert.Equal("Player sucessfully loaded.", logged);
            var play = (FrameworkElement)host.Player.FindName("PlayElement");
            // While playing, the play button's tooltip offers Pause; after StopTrack it offers
            // Play.
            Assert.True(Server.RunUntil(() => host.Player.ActiveMediaPlugin.CurrentState == MediaPluginState.Playing));
            Assert.Equal(ApplicationStrings.PauseText, ((ToolTip)ToolTipService.GetToolTip(play)).Content);
            host.Player.StopTrack();
            Assert.Equal(ApplicationStrings.PlayText, ((ToolTip)ToolTipService.GetToolTip(play)).Content);
            System.IO.File.Delete(file);
        }

        [Fact]
        public void TheHyphenShowsItsTextWhenPrefixAndSuffixAreSet()
        {
            var hyphen = new DynamicHyphenTextBlock { PrefixText = "Ana Ray", SuffixText = "Harbour" };

            // With both prefix and suffix set, the text makes the control visible.
            hyphen.Text = " - ";

            Assert.Equal(Visibility.Visible, hyphen.Visibility);
            Assert.Equal(" - ", ((TextBlock)hyphen.Content).Text);
            // An empty suffix collapses it.
            hyphen.SuffixText = "";
            Assert.Equal(Visibility.Collapsed, hyphen.Visibility);
        }

        [Fact]
        public void TheAdRegionNavigatesItsBrowserToTheAddressAndHidesItBehindItsBrush()
        {
            // A local server answering with status 200 and a small HTML page; its Url is the base
            // of the ad address and its Requests list is checked below.
            using (var ads = new Server(200, "<html>ad</html>"))
            {
                Server.Attach();
                var region = new AdvertisementRegionControl();
                region.ApplyTemplate();
                var url = new Uri(ads.Url + "ad?zone=right");

                // Refresh puts a WebBrowser in the WebBrowserHolder grid and navigates it to the
                // address.
                region.Refresh(url);

                var browser = (WebBrowser)((Grid)region.FindName("WebBrowserHolder")).Children.Single();
                Uri loaded = null;
                browser.LoadCompleted += (s, e) => loaded = e.Uri;
                Assert.True(Server.RunUntil(() => loaded != null));
                Assert.Equal(url, loaded);
                Assert.Equal(url, browser.Source);
                // The server received exactly one request, a GET for the path and query.
                Assert.StartsWith("GET /ad?zone=right", ads.Requests.Single());
                // ToggleBrowserVisibility false collapses the browser.
                region.ToggleBrowserVisibility(false);
                Assert.Equal(Visibility.Collapsed, browser.Visibility);
            }
        }
    }
}
