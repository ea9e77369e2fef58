using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.IO;

namespace zaldalin.solsavan.silverlight.MetadataParser
{
    /// <summary>
    /// Class wich contains informations about a file and functions to work with these informations
    /// </summary>
    public class FileMetadata
    {
        /// <summary>
        /// Tagfile containing the meta information
        /// </summary>
        public TagLib.File File { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileMetadata" /> class.
        /// </summary>
        /// <param name="tagFile">The tag file.</param>
        public FileMetadata(TagLib.File tagFile)
        {
            File = tagFile;

            // Without a title tag, the file name without its extension is used as the title.
            // TagLib's Tag setter decides whether this change reaches the tags in memory.
            if (ExtTools.IsNullOrLikeEmpty(File.Tag.Title))
            {
                File.Tag.Title = Path.GetFileNameWithoutExtension(File.Name);
                // Only the first character is upper-cased, e.g. "track01" becomes "Track01". This
                // assumes a non-empty name; an empty file name would throw on Substring(0, 1).
                File.Tag.Title = File.Tag.Title.Substring(0, 1).ToUpper() + File.Tag.Title.Substring(1);
            }
        }

        /// <summary>
        /// Creates an bitmap image from the stored cover image index.
        /// </summary>
        /// <param name="index">the bitmap image [int], the picture wants to be created from.</param>
        public BitmapImage CreateBitmapImageByIndex(int index)
        {
            if (index >= 0 && index < File.Tag.Pictures.Length)
            {
                // A picture that cannot be decoded returns null instead of throwing.
                try
                {
                    TagLib.IPicture pic = File.Tag.Pictures[index];
                    MemoryStream ms = new MemoryStream(pic.Data.Data);
                    BitmapImage img = new BitmapImage();
                    img.SetSource(ms);

                    return img;
                }
                catch
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Creates bitmap images from all stored cover images.
        /// </summary>
        public List<BitmapImage> CreateAllBitmapImages()
        {
            List<BitmapImage> Images = new List<BitmapImage>();
            BitmapImage img;

            for (int i = 0; i < File.Tag.Pictures.Length; i++)
            {
                img = CreateBitmapImageByIndex(i);
                if (img != null)
                {
                    Images.Add(img);
                }
            }

            return Images;
        }
    }
}
