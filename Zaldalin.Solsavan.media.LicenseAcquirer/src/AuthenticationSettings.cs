/*
 * Holds authentication configuration as plain get/set properties over private fields, with no
 * validation, so any combination of values, including nulls, can be stored.
 */
using System;

namespace Zaldalin.Solsavan.media.LicenseAcquirer
{
    public class AuthenticationSettings
    {
        public Uri Url
        {
            get { return this.url; }
            set { this.url = value; }
        }

        /// <summary>
        /// Stays null until set, as do the other reference fields, since nothing in the class
        /// assigns defaults.
        /// </summary>
        private Uri url;

        public string Class
        {
            get { return this.className; }
            set { this.className = value; }
        }

        private string className;

        public string StartPage
        {
            get { return this.startPage; }
            set { this.startPage = value; }
        }

        private string startPage;

        public Uri XapLocation
        {
            get { return this.xapLocation; }
            set { this.xapLocation = value; }
        }

        private Uri xapLocation;

        public bool IsSilentAuthEnabled
        {
            get { return this.isSilentAuthEnabled; }
            set { this.isSilentAuthEnabled = value; }
        }

        /// <summary>
        /// The silent and nonsilent flags are stored independently; both start false, and nothing
        /// here stops them being true together.
        /// </summary>
        private bool isSilentAuthEnabled;

        public bool IsNonsilentAuthEnabled
        {
            get { return this.isNonsilentAuthEnabled; }
            set { this.isNonsilentAuthEnabled = value; }
        }

        private bool isNonsilentAuthEnabled;
    }
}
