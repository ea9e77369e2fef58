/*
 * Keeps a list of silent downloads in an XML file inside a given folder, so the list survives
 * restarts, and reads it back for listeners. Adding and removing each read the whole file, let
 * XmlParsingService change the document, then overwrite the file; clearing just deletes the file.
 * The public methods do all their file access under one storage lock, so these read-modify-write
 * cycles never interleave with each other. Reading hands its result to
 * GetPersistedDownloadsCompleted instead of returning it. Failures while adding, removing or
 * reading are logged through OnLogReady and passed to listeners, not thrown to the caller.
 */
using Zaldalin.Solsavan.Logger;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Exceptions;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Services
{
    /// <summary>
    /// Handles persistence and parsing of a local file including [list] of persisted silen downloads.
    /// </summary>
    public class PersistedSilentDownloadsService : ILogReporter
    {
        /// <summary>
        /// Builds empty store documents, adds and removes entries, and reads them back out; this
        /// class only moves those documents to and from the file.
        /// </summary>
        private XmlParsingService _xmlParsingService;
        /// <summary>
        /// Full path of the store file: the constructor joins the folder with the file name.
        /// </summary>
        private string _localPersDownloadsStorePath;
        private string _localMedialibraryPath;
        /// <summary>
        /// Guards every read and write of the store file. The private reader takes no lock itself,
        /// so it must only be called while this lock is held.
        /// </summary>
        private object _lockStorage;
        private object _lockService = new object();

        /// <summary>
        /// Raised by GetPersistedDownloadsAsync with either the stored downloads or the exception
        /// that stopped reading them.
        /// </summary>
        public event EventHandler<GetPersistedDownloadsCompletedEventArgs> GetPersistedDownloadsCompleted;

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="path">Path to the place where persisted downloads storage is located.</param>
        public PersistedSilentDownloadsService(string path)
            : this(path, "Persisted Silent Downloads.dlm")
        {
        }

        /// <param name="fileName">The store's file in that folder.</param>
        protected PersistedSilentDownloadsService(string path, string fileName)
        {
            this._lockStorage = new object();

            this._localMedialibraryPath = path;
            // Example: path "lib" with the default name gives "lib\Persisted Silent Downloads.dlm"
            // on Windows.
            this._localPersDownloadsStorePath = Path.Combine(path, fileName);
            // The parsing service gets the folder, not the store file path.
            this._xmlParsingService = new XmlParsingService(path);
        }

        /// <summary>
        /// Removes all items from the XML file.
        /// </summary>
        public void RemoveAllPersistedDownloads()
        {
            // Deleting the file is the whole reset; the next add recreates it. It runs under the
            // storage lock, so no add or remove rewrites the file around it.
            lock (_lockStorage)
            {
                if (File.Exists(_localPersDownloadsStorePath))
                {
                    File.Delete(_localPersDownloadsStorePath);
                }
            }
        }

        /// <summary>
        /// Adds a persisted downloads item to the storage file.
        /// </summary>
        /// <param name="download">ActiveDownload object that represens a file.</param>
        public void PersistDownloadAsync(ActiveDownload download)
        {
            this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "Adding persisted download."),
                "PersistDownloadAsync", LogInfo.LogType.Info));

            // Declared outside the try so that the XML parsing catch can log the document as far
            // as it was built.
            XDocument doc = null;

            try
            {
                // Everything from the existence check to the final write runs under one lock, so
                // two adds can't both read the old file and each drop the other's entry.
                lock (_lockStorage)
                {
                    // A missing store is built from scratch: an empty document, then the one new
                    // entry, then a write through File.Create.
                    if (!File.Exists(_localPersDownloadsStorePath))
                    {
                        this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "Persisted downloads storage does not exist. Creating one."),
                            "PersistDownloadAsync", LogInfo.LogType.Info));

                        doc = _xmlParsingService.CreatePersistedSilentDownloadsXml();

                        this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "Persisted download created."),
                            "PersistDownloadAsync", LogInfo.LogType.Info));
                        this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "xml: ", doc), "PersistDownloadAsync", LogInfo.LogType.Warning));

                        this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "Adding an item."),
                            "PersistDownloadAsync", LogInfo.LogType.Info));
                        doc = _xmlParsingService.AddPersistedDownload(doc, download);
                        this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "Item added"),
                            "PersistDownloadAsync", LogInfo.LogType.Info));

                        this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "xml: ", doc), "PersistDownloadAsync", LogInfo.LogType.Warning));

                        try
                        {
                            using (FileStream myFile = File.Create(_localPersDownloadsStorePath))
                            {
                                myFile.SetLength(0);
                                doc.Save(myFile);
                            }
                        }
                        catch (Exception e)
                        {
                            // A failed write is only logged. The caller isn't told, and the new
                            // entry is not on disk.
                            this.DoLog(new LogInfo(e, "PersistDownloadAsync", LogInfo.LogType.Error, "When creating file."));
                            this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "File path: {0}", _localPersDownloadsStorePath), "PersistDownloadAsync", LogInfo.LogType.Warning));
                        }
                    }
                    else
                    {
                        this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "Persisted downloads storage exists."),
                            "PersistDownloadAsync", LogInfo.LogType.Info));

                        try
                        {
                            // A file that can't be read or parsed comes back as null. Throwing
                            // here sends that case down the same recovery path as any other read
                            // error.
                            doc = GetAndParsePersistedStorage();

                            if (doc == null) throw new Exception("File is either corrupted, or does not exist.");
                        }
                        catch (Exception)
                        {
                            this.DoLog(new LogInfo(
                                "Persisted downloads storage seems to be corrupted. Creating new one.", "PersistDownloadAsync", LogInfo.LogType.Info));

                            // Recovery discards the old contents: if the store held three entries
                            // but no longer parses, the file is rewritten with only the new one.
                            doc = _xmlParsingService.CreatePersistedSilentDownloadsXml();

                            this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "Persisted download created."),
                                "PersistDownloadAsync", LogInfo.LogType.Info));
                            this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "xml: ", doc), "PersistDownloadAsync", LogInfo.LogType.Warning));
                        }

                        this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "Adding an item."),
                            "PersistDownloadAsync", LogInfo.LogType.Info));
                        // If the parsing service throws here, the write is skipped and the error
                        // lands in the outer catch, so the file stays as it was.
                        doc = _xmlParsingService.AddPersistedDownload(doc, download);
                        this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "Item added"),
                            "PersistDownloadAsync", LogInfo.LogType.Info));

                        this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "xml: ", doc), "PersistDownloadAsync", LogInfo.LogType.Warning));

                        try
                        {
                            // OpenWrite keeps the existing bytes, so SetLength(0) is needed.
                            // Without it, a document shorter than the old one would leave the old
                            // tail after the new XML, and the file would no longer parse.
                            using (FileStream myFile = File.OpenWrite(_localPersDownloadsStorePath))
                            {
                                myFile.SetLength(0);
                                doc.Save(myFile);
                            }
                        }
                        catch (Exception e)
                        {
                            this.DoLog(new LogInfo(e, "PersistDownloadAsync", LogInfo.LogType.Error, "When opening file for writing."));
                        }
                    }
                }
            }
            catch (XmlParsingServiceException xmlPSE)
            {
                this.DoLog(new LogInfo(xmlPSE, "RemovePeristedDownloadAsync", LogInfo.LogType.Error));
                this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "xml: {0}", doc), "RemovePeristedDownloadAsync", LogInfo.LogType.Warning));
            }
            catch (Exception excp)
            {
                this.DoLog(new LogInfo(excp, "RemovePeristedDownloadAsync", LogInfo.LogType.Error));
            }
        }

        /// <summary>
        /// Removes a persisted downloads item from the storage file. If persisted downloads storage doesn't exists, does nothing.
        /// </summary>
        /// <param name="download">ActiveDownload object that represens a file.</param>
        public void RemovePersistedDownloadAsync(ActiveDownload download)
        {
            this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "Removing persisted download."),
                "RemovePeristedDownloadAsync", LogInfo.LogType.Info));

            XDocument doc = null;

            try
            {
                lock (_lockStorage)
                {
                    // A missing file also yields null here, after the reader logs the failed read,
                    // so removing from an absent store writes nothing.
                    doc = GetAndParsePersistedStorage();

                    if (doc == null) return;

                    // The removal is made on the document in memory, and the file is only replaced
                    // after this call returns.
                    doc = _xmlParsingService.RemovePersistedDownload(doc, download);

                    try
                    {
                        // Same truncation as when adding, because OpenWrite doesn't clear the old
                        // contents.
                        using (FileStream myFile = File.OpenWrite(_localPersDownloadsStorePath))
                        {
                            myFile.SetLength(0);
                            doc.Save(myFile);
                        }
                    }
                    catch (Exception e)
                    {
                        this.DoLog(new LogInfo(e, "RemovePeristedDownloadAsync", LogInfo.LogType.Error, "When opening file for writing."));
                    }
                }
            }
            catch (XmlParsingServiceException xmlPSE)
            {
                this.DoLog(new LogInfo(xmlPSE, "RemovePeristedDownloadAsync", LogInfo.LogType.Error));
            }
            catch (Exception excp)
            {
                this.DoLog(new LogInfo(excp, "RemovePeristedDownloadAsync", LogInfo.LogType.Error));
            }
        }

        /// <summary>
        /// Gets all perisisted downloads as a list of descriptors and raises Completed event.
        /// If an exception occurs this event raises RoutedEventArgs object with Exception property set.
        /// </summary>
        public void GetPersistedDownloadsAsync()
        {
            // The listener event is raised inside this lock. Handlers therefore run on the calling
            // thread, and adds or removes from other threads wait until the handlers return.
            lock (_lockStorage)
            {
                this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "Check if persisted downloads exist."),
                    "GetPersistedDownloadsAsync", LogInfo.LogType.Info));

                XDocument doc = null;

                try
                {
                    // A missing file is a store with nothing in it yet, so listeners get an empty
                    // list; an unreadable one reaches them as the error.
                    doc = File.Exists(_localPersDownloadsStorePath) ? GetAndParsePersistedStorage() : _xmlParsingService.CreatePersistedSilentDownloadsXml();

                    // Turns an unreadable file into an error for the listeners instead of an empty
                    // list.
                    if (doc == null) throw new PersistedDownloadsServiceException("File is either corrupted, or can't be read.");

                    // The list comes only from the parsing service. A freshly created document
                    // gives the listeners an empty list.
                    List<ActiveDownload> downloads = _xmlParsingService.GetPersistedDownloads(doc);

                    // If a handler throws here, the general catch below raises the event a second
                    // time, now carrying that exception.
                    this.GetPersistedDownloadsCompleted.IfNotNull(a => a(this, new GetPersistedDownloadsCompletedEventArgs(downloads)));
                }
                catch (XmlParsingServiceException ex)
                {
                    this.DoLog(new LogInfo(ex, "GetPersistedDownloadsAsync", LogInfo.LogType.Error));
                    this.GetPersistedDownloadsCompleted.IfNotNull(a => a(this, new GetPersistedDownloadsCompletedEventArgs(ex)));
                }
                catch (PersistedDownloadsServiceException perDSE)
                {
                    this.DoLog(new LogInfo(perDSE, "GetPersistedDownloadsAsync", LogInfo.LogType.Error));
                    this.GetPersistedDownloadsCompleted.IfNotNull(a => a(this, new GetPersistedDownloadsCompletedEventArgs(perDSE)));
                }
                catch (Exception e)
                {
                    this.DoLog(new LogInfo(e, "GetPersistedDownloadsAsync", LogInfo.LogType.Error));
                    this.GetPersistedDownloadsCompleted.IfNotNull(a => a(this, new GetPersistedDownloadsCompletedEventArgs(e)));
                }
            }
        }

        /// <summary>
        /// Reads the persisted downloads storage file and parses it as XML.
        /// Returns null if the file can't be read or parsed.
        /// </summary>
        private XDocument GetAndParsePersistedStorage()
        {
            string xml = string.Empty;
            XDocument doc = null;

            // attempt to read persisted local XML storage
            try
            {
                // Reads the whole file at once. A missing or locked file surfaces here as an
                // exception and becomes null, like any other read error.
                xml = File.ReadAllText(_localPersDownloadsStorePath);

                // The full raw contents go to the log at warning level on every read.
                this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "Data available in a storage: {0}", xml),
                    "GetAndParsePersistedStorage", LogInfo.LogType.Warning));
            }
            catch (Exception e)
            {
                this.DoLog(new LogInfo(e, "GetPersistedDownloadsAsync", LogInfo.LogType.Error));
                this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "Local path: {0}", _localPersDownloadsStorePath),
                    "GetPersistedDownloadsAsync", LogInfo.LogType.Warning));
                return null;
            }


            try
            {
                // Parsing is kept apart from reading so the log can show the raw text that failed
                // to parse.
                doc = XDocument.Parse(xml);
                this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "XML parsed sucessfully."),
                    "GetAndParsePersistedStorage", LogInfo.LogType.Info));
            }
            catch (Exception e)
            {
                this.DoLog(new LogInfo(e, "GetPersistedDownloadsAsync", LogInfo.LogType.Error));
                this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "xml: {0}", xml),
                    "GetPersistedDownloadsAsync", LogInfo.LogType.Warning, "Data from local persisted download storage can't be parsed."));
                // Returning null instead of throwing leaves each caller to choose its own
                // response: adding rebuilds the store, removing does nothing, and reading reports
                // an error.
                return null;
            }

            return doc;
        }

        public event EventHandler<LoggerEventArgs> OnLogReady;
        /// <summary>
        /// Every log entry in this class goes out here, wrapped in LoggerEventArgs and raised
        /// through OnLogReady.
        /// </summary>
        private void DoLog(LogInfo info)
        {
            OnLogReady.IfNotNull(e => e(this, new LoggerEventArgs(info)));
        }
    }
}
