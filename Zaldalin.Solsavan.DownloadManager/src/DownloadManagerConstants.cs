/*
 * Holds the file extension used for partially downloaded songs.
 */
namespace Zaldalin.Solsavan.DownloadManager
{
    public class DownloadManagerConstants
    {
        public const string PartialDownloadSongExtension = ".qdownload";

        public DownloadManagerConstants()
        {
        }
    }
}
