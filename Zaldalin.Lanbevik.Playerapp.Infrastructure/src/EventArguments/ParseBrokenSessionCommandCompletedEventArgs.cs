/*
 * Carries the result of a parse broken session command to its handlers: either an exception handed
 * to the base class, or an ApplicationAuthRelNotice kept in Data.
 */
using System;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    public class ParseBrokenSessionCommandCompletedEventArgs : BaseEventArgs
    {
        public Infrastructure.Objects.ApplicationAuthRelNotice Data { get; private set; }
        /// <summary>
        /// Failure path: Data is not set here and stays null.
        /// </summary>
        public ParseBrokenSessionCommandCompletedEventArgs(Exception e)
            : base(e)
        {
        }

        public ParseBrokenSessionCommandCompletedEventArgs(Infrastructure.Objects.ApplicationAuthRelNotice data)
        {
            Data = data;
        }
    }
}
