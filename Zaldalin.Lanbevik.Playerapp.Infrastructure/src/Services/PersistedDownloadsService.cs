using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Services
{
    /// <summary>
    /// The store of the user's (manual) downloads, "Persisted Downloads.dlm" beside the silent
    /// store, in the same format. Add, Remove, IsPresent and GetActiveDownloads are the names the
    /// main page's download handlers use.
    /// </summary>
    public class PersistedDownloadsService : PersistedSilentDownloadsService
    {
        private readonly string _storePath;

        public PersistedDownloadsService(string path)
            : base(path, "Persisted Downloads.dlm")
        {
            _storePath = Path.Combine(path, "Persisted Downloads.dlm");
        }

        public void Add(ActiveDownload download)
        {
            PersistDownloadAsync(download);
        }

        public void Remove(ActiveDownload download)
        {
            RemovePersistedDownloadAsync(download);
        }

        public bool IsPresent(ActiveDownload download)
        {
            return GetActiveDownloads().Any(d => d.DownloadableContent.FullFileName == download.DownloadableContent.FullFileName);
        }

        /// <summary>
        /// The downloads in the store now; none when it does not exist yet.
        /// </summary>
        public List<ActiveDownload> GetActiveDownloads()
        {
            return File.Exists(_storePath) ? new XmlParsingService(Path.GetDirectoryName(_storePath)).GetPersistedDownloads(XDocument.Load(_storePath)) : new List<ActiveDownload>();
        }
    }
}
