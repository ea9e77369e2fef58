using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Zaldalin.Solsavan.Logger;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Services
{
    /// <summary>
    /// The visited pages, the radios played and the bookmarked radios, each an XML file of Link
    /// elements (Title, Url, ImageUrl, Type attributes), newest first; and the portal's featured
    /// radios.
    /// </summary>
    public class LinkVisitedService : ILogReporter
    {
        private readonly string _path;

        public event EventHandler<LoggerEventArgs> OnLogReady;

        /// <param name="path">The library folder.</param>
        public LinkVisitedService(string path)
        {
            _path = path;
        }

        public ObservableCollection<LinkVisited> GetAllLinksVisited(string file)
        {
            return new ObservableCollection<LinkVisited>(Read(file).Select(l => new LinkVisited
            {
                Title = (string)l.Attribute("Title"),
                Url = (string)l.Attribute("Url"),
                ImageUrl = (string)l.Attribute("ImageUrl"),
                Type = (InitializationParameters.LinkType)Enum.Parse(typeof(InitializationParameters.LinkType), (string)l.Attribute("Type") ?? "Default")
            }));
        }

        /// <summary>
        /// Puts the link first; an earlier visit of the same address is dropped.
        /// </summary>
        public void WriteLinkVisited(string file, LinkVisited link)
        {
            Write(file, Link(link.Title, link.Url, link.ImageUrl, new XAttribute("Type", link.Type)), Read(file).Where(l => (string)l.Attribute("Url") != link.Url));
        }

        public ObservableCollection<RadioVisited> GetAllRadiosVisited(string file)
        {
            return new ObservableCollection<RadioVisited>(Read(file).Select(l => new RadioVisited((string)l.Attribute("Title"), (string)l.Attribute("Url"), (string)l.Attribute("ImageUrl"))));
        }

        public void WriteRadioVisited(string file, RadioVisited radio)
        {
            Write(file, Link(radio.Title, radio.Url, radio.ImageUrl), Read(file).Where(l => (string)l.Attribute("Url") != radio.Url));
        }

        public List<FavouriteRadios> GetAllBookmarkRadios(string file)
        {
            return Read(file).Select(l => new FavouriteRadios((string)l.Attribute("Title"), (string)l.Attribute("Url"), (string)l.Attribute("ImageUrl"))).ToList();
        }

        /// <summary>
        /// Adds the bookmark; false when the radio is bookmarked already or the file cannot be written.
        /// </summary>
        public bool WriteBookmarkRadios(string file, FavouriteRadios radio)
        {
            try
            {
                List<XElement> links = Read(file).ToList();
                if (links.Any(l => (string)l.Attribute("Url") == radio.Url)) return false;
                Write(file, Link(radio.Title, radio.Url, radio.ImageUrl), links);
                return true;
            }
            catch (Exception e)
            {
                OnLogReady.IfNotNull(h => h(this, new LoggerEventArgs(new LogInfo(e, "WriteBookmarkRadios", LogInfo.LogType.Error, file))));
                return false;
            }
        }

        public void DeleteBookmarkRadios(string file, FavouriteRadios radio)
        {
            Write(file, null, Read(file).Where(l => (string)l.Attribute("Title") != radio.Title || (string)l.Attribute("Url") != radio.Url));
        }

        /// <summary>
        /// The portal's featured radios answer: Radio elements with Title, Url and ImageUrl.
        /// </summary>
        public ObservableCollection<RadioVisited> GetFeaturedRadios(string response)
        {
            return new ObservableCollection<RadioVisited>(XElement.Parse(response).Elements("Radio").Select(r => new RadioVisited((string)r.Element("Title"), (string)r.Element("Url"), (string)r.Element("ImageUrl"))));
        }

        private static XElement Link(string title, string url, string imageUrl, params object[] more)
        {
            return new XElement("Link", new XAttribute("Title", title ?? string.Empty), new XAttribute("Url", url ?? string.Empty), new XAttribute("ImageUrl", imageUrl ?? string.Empty), more);
        }

        /// <summary>
        /// The file's links; a file name without a folder is in the library folder.
        /// </summary>
        private IEnumerable<XElement> Read(string file)
        {
            file = Path.Combine(_path, file);
            return File.Exists(file) ? XDocument.Load(file).Root.Elements("Link").ToList() : new List<XElement>();
        }

        private void Write(string file, XElement first, IEnumerable<XElement> rest)
        {
            new XDocument(new XElement("Links", first, rest.ToList())).Save(Path.Combine(_path, file));
        }
    }
}
