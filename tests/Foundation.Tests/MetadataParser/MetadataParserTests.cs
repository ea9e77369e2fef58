/*
 * Tests parsing of MP3 tags and covers, and the static allowed and forbidden extension lists that
 * decide which files get parsed. Each test writes its audio with WriteMp3 into a temporary folder
 * of its own, tagging it through TagLib when a title is given. It then reads the file back through
 * FileMetadataParser by path or by stream, through FolderMetadataParser by folder, or through
 * FileMetadata directly. The constructor and Dispose both reset FileExtensions.Allowed and
 * Forbidden to empty lists, because those lists are static and entries added by one test would
 * otherwise reach the next.
 */
using System;
using System.IO;
using System.Linq;
using TagLib;
using Xunit;
using zaldalin.solsavan.silverlight.MetadataParser;

namespace Player.Tests.MetadataParser
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time, which the shared static FileExtensions
    /// lists need.
    /// </summary>
    [Collection("FileExtensions")]
    public class MetadataParserTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance; xUnit builds one instance per test, so a folder scan only sees
        /// the files that test wrote.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "meta-" + Guid.NewGuid());

        public MetadataParserTests()
        {
            Directory.CreateDirectory(_folder);
            // The first test parses an .mp3 while both lists are empty, so these tests rely on an
            // empty Allowed list refusing nothing.
            FileExtensions.Allowed = new System.Collections.Generic.List<string>();
            FileExtensions.Forbidden = new System.Collections.Generic.List<string>();
        }

        public void Dispose()
        {
            FileExtensions.Allowed = new System.Collections.Generic.List<string>();
            FileExtensions.Forbidden = new System.Collections.Generic.List<string>();
            // The recursive delete also removes the tagged MP3s and the copy.wma made by the
            // folder test.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Ten silent MPEG-1 layer III frames, with an ID3 title and a 3x2 PNG cover written by TagLib when given.
        /// </summary>
        private string WriteMp3(string name, string title)
        {
            var path = Path.Combine(_folder, name);
            // Each frame is a zeroed buffer with a four-byte header at its start; ten copies
            // joined together give TagLib audio it can attach a tag to.
            var frame = new byte[417];
            new byte[] { 0xFF, 0xFB, 0x90, 0x64 }.CopyTo(frame, 0);
            System.IO.File.WriteAllBytes(path, Enumerable.Repeat(frame, 10).SelectMany(f => f).ToArray());
            // A null title leaves the file with no tag at all, which the capitalised-name test
            // relies on.
            if (title != null)
            {
                using (var file = TagLib.File.Create(path))
                {
                    file.Tag.Title = title;
                    // The cover holds only these header bytes; the first test checks that its
                    // width reads back as 3.
                    var png = new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 3, 0, 0, 0, 2, 8, 6, 0, 0, 0 };
                    file.Tag.Pictures = new IPicture[] { new Picture(new ByteVector(png)) { Type = PictureType.FrontCover, MimeType = "image/png" } };
                    // Save writes the tag into the file, and the using block then releases the
                    // handle so the later reads and the copy can open it.
                    file.Save();
                }
            }
            return path;
        }

        [Fact]
        public void ParseReadsTitleAndCoverByPathStreamAndFolder()
        {
            var path = WriteMp3("song.mp3", "Night Train");

            var byPath = FileMetadataParser.Parse(path);
            Assert.Equal("Night Train", byPath.File.Tag.Title);
            // Single also asserts that exactly one image is built from the one front cover.
            var cover = Assert.Single(byPath.CreateAllBitmapImages());
            Assert.Equal(3, cover.PixelWidth);

            using (var stream = new MemoryStream(System.IO.File.ReadAllBytes(path)))
            {
                // The stream overload gets the file name alongside the bytes, since a stream
                // carries no name of its own.
                Assert.Equal("Night Train", FileMetadataParser.Parse(stream, "song.mp3").File.Tag.Title);
            }

            // The copy has the same bytes under a .wma name, so Single passes only if the folder
            // scan skips the forbidden file rather than parsing it too.
            System.IO.File.Copy(path, Path.Combine(_folder, "copy.wma"));
            FileExtensions.AddForbidden("wma");
            Assert.Equal("Night Train", Assert.Single(FolderMetadataParser.Parse(_folder)).File.Tag.Title);
        }

        [Fact]
        public void UntitledFileIsNamedAfterItsFileCapitalised()
        {
            // Untagged "quiet song.mp3" reads back as "Quiet song": the extension is dropped and
            // only the first letter is raised.
            Assert.Equal("Quiet song", FileMetadataParser.Parse(WriteMp3("quiet song.mp3", null)).File.Tag.Title);
        }

        [Fact]
        public void ExtensionListsRefuseClashesAndFilterFiles()
        {
            // ".WMA" with a dot and capitals clashes with "wma", so entries are compared after the
            // dot and case are removed; Assert.Throws needs the thrown type to be exactly
            // Exception.
            FileExtensions.AddForbidden(".WMA");
            var clash = Assert.Throws<Exception>(() => FileExtensions.AddAllowed("wma"));
            Assert.Contains("Forbidden", clash.Message);

            FileExtensions.AddAllowed("mp3");
            // Once Allowed holds an entry, an extension on neither list ("ogg") fails the check,
            // and the comparison ignores case.
            Assert.True(FileExtensions.Check("a.MP3"));
            Assert.False(FileExtensions.Check("a.ogg"));
            Assert.False(FileExtensions.Check("a.wma"));

            // The file does not exist, so an ArgumentException rather than a file error shows the
            // extension is checked before anything is opened.
            var refused = Assert.Throws<ArgumentException>(() => FileMetadataParser.Parse(Path.Combine(_folder, "noextension")));
            Assert.StartsWith("Not allowed file format", refused.Message);
        }

        [Fact]
        public void AnAssignedListReplacesTheOldOneWithAllItsEntries()
        {
            // The second assignment leaves only its own entries, normalised to "mp3", with "wma"
            // from the first list gone.
            FileExtensions.Allowed = new System.Collections.Generic.List<string> { "mp3", "wma" };
            FileExtensions.Allowed = new System.Collections.Generic.List<string> { ".MP3", "ogg" };
            Assert.Equal(new[] { "mp3", "ogg" }, FileExtensions.Allowed);

            FileExtensions.Allowed = new System.Collections.Generic.List<string>();
            FileExtensions.Forbidden = new System.Collections.Generic.List<string> { "wma" };
            // Assigning a list that repeats an entry already present does not throw, and every
            // entry of the new list takes effect.
            FileExtensions.Forbidden = new System.Collections.Generic.List<string> { "wma", "exe" };
            Assert.False(FileExtensions.Check("a.wma"));
        }

        [Fact]
        public void AFileWithMoreThan255PicturesGivesEachOfThem()
        {
            var file = TagLib.File.Create(WriteMp3("covers.mp3", "Covers"));
            // Each width is written as two bytes, high then low: for w = 300, w >> 8 is 1 and
            // (byte)w is 44, and 1 × 256 + 44 = 300, so the widths run past what one byte can
            // count.
            file.Tag.Pictures = Enumerable.Range(1, 300).Select(w => (IPicture)new Picture(new ByteVector(
                new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, (byte)(w >> 8), (byte)w, 0, 0, 0, 2, 8 }))).ToArray();

            // Running on a task with a 20-second wait makes a loop that never ends fail the test
            // instead of hanging it.
            var all = System.Threading.Tasks.Task.Run(() => new FileMetadata(file).CreateAllBitmapImages());

            Assert.True(all.Wait(TimeSpan.FromSeconds(20)));
            // The widths come back as 1 to 300 in order, so every picture is returned once and in
            // tag order.
            Assert.Equal(Enumerable.Range(1, 300), all.Result.Select(i => i.PixelWidth));
        }
    }
}
