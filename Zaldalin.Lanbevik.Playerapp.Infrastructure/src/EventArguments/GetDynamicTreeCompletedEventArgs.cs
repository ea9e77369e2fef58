using System;
using System.Collections.Generic;
using Zaldalin.Solsavan.CustomTreeView;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// The account's playlist and share-list tree, or the error that stopped loading it.
    /// </summary>
    public class GetDynamicTreeCompletedEventArgs : BaseEventArgs
    {
        public IEnumerable<TreeItem> Treeitems { get; private set; }

        public GetDynamicTreeCompletedEventArgs(IEnumerable<TreeItem> treeitems)
        {
            Treeitems = treeitems;
        }

        public GetDynamicTreeCompletedEventArgs(Exception error)
            : base(error)
        {
        }
    }
}
