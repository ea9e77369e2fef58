// Stand-in for the Silverlight Media Framework (Microsoft.SilverlightMediaFramework.Utilities.Extensions).
// IfNotNull and GoToVisualState are the project's own (003's extensions); only ForEach is SMF's here.
using System;
using System.Collections.Generic;

namespace Microsoft.SilverlightMediaFramework.Utilities.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action on each item (on a copy, so the action may change the source).
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in new List<T>(source))
            {
                action(item);
            }
        }
    }
}
