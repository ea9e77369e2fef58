/*
 * Three process-wide dictionaries for session values, system values and request fields. The
 * properties have getters only, so every caller shares and changes the same instances;
 * RequestHelper.Init copies Request into each new client's data.
 */
using System.Collections.Generic;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Zaldalin.Solsavan.baseplayer.infrastructure.utilities.session;

namespace Zaldalin.Solsavan.baseplayer.infrastructure.utilities.session
{
    public static class SessionManager
    {
        #region Propertes

        private static Dictionary<string, object> _session = new Dictionary<string, object>();
        public static Dictionary<string, object> Session
        {
            get { return _session; }
        }

        private static Dictionary<string, object> _system = new Dictionary<string, object>();
        public static Dictionary<string, object> System
        {
            get { return _system; }
        }

        private static Dictionary<string, string> _request = new Dictionary<string, string>();
        public static Dictionary<string, string> Request
        {
            get { return _request; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// A missing key, a null dictionary or a failed cast all return default(T). Unboxing needs
        /// the exact type: a stored int 5 read as long returns 0.
        /// </summary>
        public static T ItemGet<T>(string key, Dictionary<string, object> data)
        {
            try
            {
                return (T)data[key];
            }
            catch
            {
                return default(T);
            }
        }

        #endregion
    }
}
