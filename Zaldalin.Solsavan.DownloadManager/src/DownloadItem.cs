/*
 * Holds one download's state: source URL, destination folder and file name, plus progress fields
 * and pause and failure flags. DownloadHelper reads and sets some of these fields.
 */
namespace Zaldalin.Solsavan.DownloadManager
{
    public class DownloadItem
    {
        public string Id { get; set; }
        public string SourceURL { get; set; }
        public string DestinationURL { get; set; }
        public string FileName { get; set; }
        public DownloadState State { get; set; }
        public int PercentageComplete { get; set; }
        public bool DownloadPaused { get; set; }
        public bool DownloadFailed { get; set; }
        public long DownloadedFileSizeBytes { get; set; }
        public long CompleteFileSizeBytes { get; set; }
        public long DataTransferBytesPerSecond { get; set; }
        public string TimeRemaining { get; set; }
    }
}
