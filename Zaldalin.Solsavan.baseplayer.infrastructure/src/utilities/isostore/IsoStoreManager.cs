/*
 * Reads, writes, deletes and checks text files in isolated storage. Every call opens its store and
 * disposes it before returning, so nothing stays open between calls.
 */
using System.IO;
using System.IO.IsolatedStorage;

namespace Zaldalin.Solsavan.baseplayer.infrastructure.utilities.isostore
{
    public class IsoStoreManager
    {
        /// <summary>
        /// Default file name used by SaveData and LoadData when fileName is empty.
        /// </summary>
        public const string IsoStoreFile = "params.xml";

        /// <summary>
        /// AppStore, LocalStore and Machine share Application's value, so each of them selects the
        /// per-application store; only Site selects the per-site store.
        /// </summary>
        public enum StoreType { Site, Application, AppStore = Application, LocalStore = Application, Machine = Application }

        /// <summary>
        /// FileMode.Create truncates any existing file, so data replaces earlier content rather
        /// than adding to it.
        /// </summary>
        public static void SaveData(string data, string fileName = "", StoreType type = StoreType.Application)
        {
            using (IsolatedStorageFile store = ((type == StoreType.Application) ? IsolatedStorageFile.GetUserStoreForApplication() : IsolatedStorageFile.GetUserStoreForSite()))
            using (IsolatedStorageFileStream s = new IsolatedStorageFileStream((fileName == "") ? IsoStoreFile : fileName, FileMode.Create, store))
            using (StreamWriter writer = new StreamWriter(s))
            {
                writer.Write(data);
                writer.Close();
            }
        }

        /// <summary>
        /// Throws if the file does not exist. Lines are joined with no separator, so a file holding
        /// "a", a line break, then "b" loads as "ab".
        /// </summary>
        public static string LoadData(string fileName = "", StoreType type = StoreType.Application)
        {
            string result = string.Empty;
            
            using (IsolatedStorageFile store = ((type == StoreType.Application) ? IsolatedStorageFile.GetUserStoreForApplication() : IsolatedStorageFile.GetUserStoreForSite()))
            using (IsolatedStorageFileStream s = new IsolatedStorageFileStream((fileName == "") ? IsoStoreFile : fileName, FileMode.Open, store))
            using (StreamReader reader = new StreamReader(s))
            {
                string i = string.Empty;
                while ((i = reader.ReadLine()) != null)
                    result += i;
            }

            return result;
        }

        /// <summary>
        /// Unlike SaveData and LoadData, an empty fileName is not replaced with params.xml here.
        /// </summary>
        public static void DeleteFile(string fileName, StoreType type = StoreType.Application)
        {
            using (IsolatedStorageFile store = ((type == StoreType.Application) ? IsolatedStorageFile.GetUserStoreForApplication() : IsolatedStorageFile.GetUserStoreForSite()))
            {
                store.DeleteFile(fileName);
            }
        }

        public static bool FileExists(string fileName, StoreType type = StoreType.Application)
        {
            using (IsolatedStorageFile store = ((type == StoreType.Application) ? IsolatedStorageFile.GetUserStoreForApplication() : IsolatedStorageFile.GetUserStoreForSite()))
            {
                return store.FileExists(fileName);
            }
        }
    }
}
