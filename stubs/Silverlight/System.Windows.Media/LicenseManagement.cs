// Stand-in for the Silverlight runtime (System.Windows.Media): the machine's store of DRM licences.
// Licences are only ever refused here, so the store holds none.
using System.Collections.Generic;
using System.IO;

namespace System.Windows.Media
{
    public sealed class MediaLicense
    {
        internal MediaLicense()
        {
        }

        public bool Usable { get; internal set; }
    }

    public static class LicenseManagement
    {
        /// <summary>
        /// The stored licences for the protected content in the stream: none.
        /// </summary>
        public static IEnumerable<MediaLicense> SelectLicenses(Stream mediaStream)
        {
            return new List<MediaLicense>();
        }
    }
}
