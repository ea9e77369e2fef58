// Stand-in for the Silverlight runtime (System.Windows.Media.Imaging): a bitmap keeps its address or
// the bytes it was given; nothing is decoded beyond the PNG/JPEG size header.
using System.IO;

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        /// <summary>
        /// The image bytes given to SetSource.
        /// </summary>
        public byte[] Data { get; private set; }

        public virtual void SetSource(Stream streamSource)
        {
            var copy = new MemoryStream();
            streamSource.CopyTo(copy);
            Data = copy.ToArray();
            ReadSize(Data);
        }

        private void ReadSize(byte[] d)
        {
            if (d.Length > 24 && d[0] == 0x89 && d[1] == (byte)'P')
            {
                PixelWidth = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                PixelHeight = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
            }
            for (int i = 2; d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8 && i + 9 < d.Length;)
            {
                if (d[i] != 0xFF)
                {
                    break;
                }
                if (d[i + 1] >= 0xC0 && d[i + 1] <= 0xC3)
                {
                    PixelHeight = (d[i + 5] << 8) | d[i + 6];
                    PixelWidth = (d[i + 7] << 8) | d[i + 8];
                    break;
                }
                i += 2 + ((d[i + 2] << 8) | d[i + 3]);
            }
        }
    }

    public enum BitmapCreateOptions
    {
        None = 0,
        DelayCreation = 2,
        IgnoreImageCache = 8
    }

    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        /// <summary>
        /// Only stores the address: nothing is fetched or decoded, so PixelWidth and PixelHeight
        /// stay 0 and neither ImageOpened nor ImageFailed is ever raised. Silverlight instead loads
        /// the image and raises one of the two.
        /// </summary>
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        public Uri UriSource { get; set; }

        public BitmapCreateOptions CreateOptions { get; set; }

        public override string ToString()
        {
            return UriSource != null ? UriSource.OriginalString : base.ToString();
        }
    }
}

namespace System.Windows
{
    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public ExceptionRoutedEventArgs(Exception errorException)
        {
            ErrorException = errorException;
        }

        public Exception ErrorException { get; private set; }
    }
}
