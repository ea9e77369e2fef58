/*
 * Downloads a XAML ResourceDictionary whose URL comes from the PlayerSettings TemplateUrl element
 * and merges it into the application resources. Results come back only as events:
 * TemplateNotSpecified synchronously, while the success event and download or parse failures are
 * raised later from the download callback.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Xml.Linq;
using System.Windows.Markup;
using System.Windows.Browser;
using System.Windows.Controls;

using Zaldalin.Solsavan.baseplayer.infrastructure.eventargs;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;

namespace Zaldalin.Solsavan.baseplayer.infrastructure.utilities.templates
{
    public class TemplatesManager : ITemplatesManager
    {
        #region Events

        public event EventHandler TemplatePreloadedAndMerged;
        public event EventHandler TemplateNotSpecified;
        public event EventHandler<CustomEventArgs<Exception>> TemplatePreloadFailed;

        #endregion

        #region Methods

        /// <summary>
        /// Missing PlayerSettings or a bad URL raises TemplatePreloadFailed, and a missing
        /// TemplateUrl raises TemplateNotSpecified. Success raises TemplatePreloadedAndMerged,
        /// and a failed download or malformed XAML TemplatePreloadFailed, later, from the download
        /// callback.
        /// </summary>
        public void PreloadAndMerge(XDocument xml)
        {
            try
            {
                // Checks for PlayerSettings at any depth, though only a direct child of the root
                // is read next; a deeper one leaves player null, and the resulting exception
                // raises TemplatePreloadFailed.
                if (!(xml.Descendants(InitParams.PlayerSettings.Root).Count() > 0))
                {
                    throw new Exception("Player settings are empty.");
                }

                XElement player = xml.Root.Element(InitParams.PlayerSettings.Root);

                Uri templateUrl = null;

                if (player.Elements(InitParams.PlayerSettings.TemplateUrl).Any())
                {
                    // A relative or malformed decoded URL throws UriFormatException here, which
                    // the outer catch reports as TemplatePreloadFailed.
                    templateUrl = new Uri(HttpUtility.UrlDecode(player.Element(InitParams.PlayerSettings.TemplateUrl).Value));

                    WebClient templateLoader = new WebClient();
                    // Runs after PreloadAndMerge has returned, so it is outside the surrounding
                    // try and reports its own failures.
                    templateLoader.DownloadStringCompleted += (s, e) =>
                    {
                        // A cancelled download with no error raises none of the three events.
                        if (e.Cancelled == false && e.Error == null)
                        {
                            try
                            {
                                // A valid XAML root that is not a ResourceDictionary gives null,
                                // and then no event is raised.
                                ResourceDictionary dictionary = XamlReader.Load(e.Result) as ResourceDictionary;
                                if (dictionary != null)
                                {
                                    // Clearing first leaves this template as the only merged
                                    // dictionary, replacing any merged earlier.
                                    Application.Current.Resources.MergedDictionaries.Clear();
                                    Application.Current.Resources.MergedDictionaries.Add(dictionary);

                                    this.TemplatePreloadedAndMerged.
                                        IfNotNull(i => i(this, EventArgs.Empty));
                                }
                            }
                            catch (XamlParseException xp)
                            {
                                // Only XAML parse errors are caught here; any other exception in
                                // this callback is not turned into an event.
                                this.TemplatePreloadFailed.IfNotNull(i => i(this, new CustomEventArgs<Exception>(new Exception(
                                    "Unable to merge dictionaries. Error: " + xp.Message
                                ))));
                            }
                        }
                        else if (e.Error != null)
                        {
                            this.TemplatePreloadFailed.IfNotNull(i => i(this, new CustomEventArgs<Exception>(e.Error)));
                        }
                    };
                    templateLoader.DownloadStringAsync(templateUrl);
                }
                else
                {
                    this.TemplateNotSpecified.IfNotNull(i => i(this, EventArgs.Empty));
                }
            }
            catch (Exception ex)
            {
                this.TemplatePreloadFailed.IfNotNull(i => i(this, new CustomEventArgs<Exception>(ex)));
            }
        }

        #endregion
    }
}
