// Stand-in for the Silverlight runtime (System.Windows): a message box prints its text and returns
// the answer the launcher queued (OK when none is queued).
using System.Collections.Generic;

namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    public static class MessageBox
    {
        /// <summary>
        /// The answers for the next message boxes, in turn.
        /// </summary>
        public static readonly Queue<MessageBoxResult> Answers = new Queue<MessageBoxResult>();

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            var answer = Answers.Count > 0 ? Answers.Dequeue() : MessageBoxResult.OK;
            if (button == MessageBoxButton.OK)
            {
                answer = MessageBoxResult.OK;
            }
            Console.WriteLine("[MessageBox] {0}: {1} -> {2}", caption, messageBoxText, answer);
            return answer;
        }
    }
}
