using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using System.IO.IsolatedStorage;
using System.Globalization;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects
{
    public class CommonMethod
    {
        #region Add Key In Isolated Memory
        /// <summary>
        /// Adds the key in isolated memory.
        /// </summary>
        /// <param name="userSettings">The user settings.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>

        public static void AddKeyInIsolatedMemory(IsolatedStorageSettings userSettings, string key, string value)
        {
            // Settings Add throws when the key already exists, so any old entry is removed first
            // to make this an overwrite.
            if (userSettings.Contains(key))
            {
                userSettings.Remove(key);
            }
            userSettings.Add(key, value);
        }

        /// <summary>
        /// The name MainPage saves the user-guide choice under; the same as AddKeyInIsolatedMemory.
        /// </summary>
        public static void SaveValueIntoIsolatedMemory(IsolatedStorageSettings userSettings, string key, string value)
        {
            AddKeyInIsolatedMemory(userSettings, key, value);
        }

        #endregion

        #region Get Value From Isolated Memory
        /// <summary>
        /// Gets the value from isolated memory.
        /// </summary>
        /// <param name="userSettings">The user settings.</param>
        /// <param name="key">The key.</param>
        public static string GetValueFromIsolatedMemory(IsolatedStorageSettings userSettings, string key)
        {
            if (userSettings.Contains(key))
            {
                // A stored null reads back as an empty string, and surrounding spaces are trimmed,
                // so " abc " returns "abc".
                return Convert.ToString(userSettings[key], CultureInfo.InvariantCulture).Trim();
            }
            // A missing key also gives an empty string, so callers cannot tell it apart from a
            // stored blank value.
            return string.Empty;
        }

        #endregion

        #region Add Key In Isolated Memory
        public static void AddKeyInIsolatedMemory(IsolatedStorageSettings userSettings, string key, object value)
        {
            if (userSettings.Contains(key))
            {
                userSettings.Remove(key);
            }
            userSettings.Add(key, value);
        }
        #endregion

        #region Get Value From Isolated Memory
        public static object GetValueFromIsolatedMemory(string key, IsolatedStorageSettings userSettings)
        {
            if (userSettings.Contains(key))
            {
                return userSettings[key];
            }
            // A missing key returns a new plain object, never null, so a null check will not
            // detect it.
            return new object();
        }
        #endregion

    }
}
