// Stand-in for the Silverlight runtime (System.Windows.Controls): the open-file dialog. Nobody is at a
// dialog here: it answers with the files the launcher queued (cancelled when none were).
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Windows.Controls
{
    public sealed class OpenFileDialog
    {
        private static readonly Queue<string[]> _answers = new Queue<string[]>();

        public string Filter { get; set; }
        public bool Multiselect { get; set; }
        public IEnumerable<FileInfo> Files { get; private set; }

        /// <summary>
        /// The files the next dialog chooses (the launcher's "open").
        /// </summary>
        public static void QueueAnswer(string[] paths)
        {
            _answers.Enqueue(paths);
        }

        /// <summary>
        /// True with the queued files (only the first unless Multiselect); false when none were queued.
        /// </summary>
        public bool? ShowDialog()
        {
            var paths = _answers.Count > 0 ? _answers.Dequeue() : new string[0];
            Files = paths.Take(Multiselect ? paths.Length : 1).Select(p => new FileInfo(p)).ToList();
            Console.WriteLine("[OpenFileDialog] " + Filter + " -> " + (paths.Length == 0 ? "cancelled" : string.Join(", ", Files.Select(f => f.FullName))));
            return paths.Length > 0;
        }
    }
}
