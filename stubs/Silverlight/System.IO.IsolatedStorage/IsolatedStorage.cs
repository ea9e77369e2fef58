// Stand-in for the Silverlight runtime (System.IO.IsolatedStorage): the application's and the site's
// stores are folders of this machine's isolated-storage area, named after the application's assembly
// (or the SILVERLIGHT_ISOSTORE folder when set), and the settings are a file in the application store.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// Maps Silverlight's isolated storage onto ordinary folders. Each store is a folder under one
    /// base folder, every path given to a store is joined to that folder, and the streams are plain
    /// file streams opened there. The settings are one shared dictionary, loaded from an XML file
    /// in the application store on first access and written back only by Save.
    /// </summary>
    public class IsolatedStorageException : Exception
    {
        public IsolatedStorageException(string message) : base(message)
        {
        }
    }

    public sealed class IsolatedStorageFile : IDisposable
    {
        private IsolatedStorageFile(string root)
        {
            Root = root;
            Directory.CreateDirectory(root);
        }

        internal string Root { get; private set; }

        public long AvailableFreeSpace
        {
            // Returns the whole quota however much is stored, whereas Silverlight gives the quota
            // less the space in use.
            get { return Quota; }
        }

        public long Quota
        {
            get { return 100L * 1024 * 1024; }
        }

        private static string BaseFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("SILVERLIGHT_ISOSTORE");
                if (string.IsNullOrEmpty(folder))
                {
                    string app = (Assembly.GetEntryAssembly()?.GetName().Name ?? "app");
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "IsolatedStorage", app);
                }
                return folder;
            }
        }

        public static IsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorageFile(Path.Combine(BaseFolder, "Application"));
        }

        public static IsolatedStorageFile GetUserStoreForSite()
        {
            return new IsolatedStorageFile(Path.Combine(BaseFolder, "Site"));
        }

        internal string Map(string path)
        {
            return Path.Combine(Root, path.Replace('\\', '/').TrimStart('/'));
        }

        public bool FileExists(string path)
        {
            return File.Exists(Map(path));
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(Map(path));
        }

        public void CreateDirectory(string dir)
        {
            Directory.CreateDirectory(Map(dir));
        }

        public void DeleteFile(string file)
        {
            if (!File.Exists(Map(file)))
            {
                throw new IsolatedStorageException("Unable to delete file.");
            }
            File.Delete(Map(file));
        }

        public void DeleteDirectory(string dir)
        {
            Directory.Delete(Map(dir));
        }

        public string[] GetFileNames(string searchPattern)
        {
            string dir = Path.GetDirectoryName(Map(searchPattern));
            return Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(searchPattern)).Select(Path.GetFileName).ToArray() : new string[0];
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode)
        {
            return new IsolatedStorageFileStream(path, mode, this);
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode, FileAccess access)
        {
            return new IsolatedStorageFileStream(path, mode, access, this);
        }

        public IsolatedStorageFileStream CreateFile(string path)
        {
            return new IsolatedStorageFileStream(path, FileMode.Create, this);
        }

        public bool IncreaseQuotaTo(long newQuotaSize)
        {
            // Always grants the request without asking anyone and leaves Quota unchanged, while
            // Silverlight prompts the user, allows the call only from a user-initiated event and
            // returns false when refused.
            return true;
        }

        public void Dispose()
        {
        }
    }

    public class IsolatedStorageFileStream : FileStream
    {
        public IsolatedStorageFileStream(string path, FileMode mode, IsolatedStorageFile isf)
            : base(isf.Map(path), mode, mode == FileMode.Append ? FileAccess.Write : FileAccess.ReadWrite)
        {
        }

        public IsolatedStorageFileStream(string path, FileMode mode, FileAccess access, IsolatedStorageFile isf)
            : base(isf.Map(path), mode, access)
        {
        }
    }

    /// <summary>
    /// Key/value settings kept in the application store's file "__settings.xml"; Save writes it.
    /// Values are kept as their string form with their type's name; other objects (an
    /// ApplicationLanguage, ...) as Silverlight keeps them, written by the DataContractSerializer.
    /// </summary>
    public sealed class IsolatedStorageSettings : IDictionary<string, object>
    {
        private const string FileName = "__settings.xml";
        private static IsolatedStorageSettings _application;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private IsolatedStorageSettings()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                {
                    return;
                }
                foreach (var e in XDocument.Load(store.Map(FileName)).Root.Elements("Setting"))
                {
                    var type = Type.GetType((string)e.Attribute("Type"));
                    _values[(string)e.Attribute("Key")] = type == null ? e.Value : e.HasElements ? new DataContractSerializer(type).ReadObject(e.Elements().First().CreateReader()) : type.IsEnum ? Enum.Parse(type, e.Value) : Convert.ChangeType(e.Value, type, Globalization.CultureInfo.InvariantCulture);
                }
            }
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return _application ?? (_application = new IsolatedStorageSettings()); }
        }

        public static IsolatedStorageSettings SiteSettings
        {
            // The site settings are the very same object as the application settings here, while
            // Silverlight keeps them apart.
            get { return ApplicationSettings; }
        }

        /// <summary>
        /// Silverlight saves the application settings when the application closes.
        /// </summary>
        internal static void SaveIfLoaded()
        {
            _application?.Save();
        }

        public void Save()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                new XDocument(new XElement("Settings", _values.Where(v => v.Value != null).Select(v => new XElement("Setting",
                    new XAttribute("Key", v.Key),
                    new XAttribute("Type", v.Value.GetType().AssemblyQualifiedName),
                    v.Value is IConvertible ? (object)Convert.ToString(v.Value, Globalization.CultureInfo.InvariantCulture) : Serialize(v.Value))))).Save(store.Map(FileName));
            }
        }

        private static XElement Serialize(object value)
        {
            var document = new XDocument();
            using (var writer = document.CreateWriter())
            {
                new DataContractSerializer(value.GetType()).WriteObject(writer, value);
            }
            return document.Root;
        }

        public object this[string key]
        {
            get { return _values[key]; }
            set { _values[key] = value; }
        }

        public bool Contains(string key)
        {
            return _values.ContainsKey(key);
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object o;
            if (_values.TryGetValue(key, out o) && o is T)
            {
                value = (T)o;
                return true;
            }
            value = default(T);
            return false;
        }

        public ICollection<string> Keys
        {
            get { return _values.Keys; }
        }

        public ICollection<object> Values
        {
            get { return _values.Values; }
        }

        public int Count
        {
            get { return _values.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(string key, object value)
        {
            _values.Add(key, value);
        }

        public bool ContainsKey(string key)
        {
            return _values.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            return _values.Remove(key);
        }

        public bool TryGetValue(string key, out object value)
        {
            return _values.TryGetValue(key, out value);
        }

        public void Add(KeyValuePair<string, object> item)
        {
            _values.Add(item.Key, item.Value);
        }

        public void Clear()
        {
            _values.Clear();
        }

        public bool Contains(KeyValuePair<string, object> item)
        {
            return _values.Contains(item);
        }

        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<string, object>>)_values).CopyTo(array, arrayIndex);
        }

        public bool Remove(KeyValuePair<string, object> item)
        {
            return ((ICollection<KeyValuePair<string, object>>)_values).Remove(item);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _values.GetEnumerator();
        }
    }
}
