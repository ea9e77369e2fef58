/*
 * Holds the data for one tree node as plain properties over private fields: a file path, title,
 * node type, image, XAML icon template, drop flag, name and a collection of child TreeItem
 * entries. Each setter only stores its value and raises no change notification, so a bound view
 * will not see later edits to these properties.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
 
namespace Zaldalin.Solsavan.CustomTreeView
{
    public class SilentTreeItem
    {
        private string backingFilePath;
        private string backingTitle;
        /// <summary>
        /// Typed as object, so any value is accepted and nothing here checks it.
        /// </summary>
        private object backingNodeType;
        private Uri backingImage;
        private DataTemplate backingXamlTemplate;
        private ObservableCollection<TreeItem> backingItems;
        private bool backingAllowDrop;
        private string _name;

        public string FilePath
        {
            get { return this.backingFilePath; }
            set { this.backingFilePath = value; }
        }

        public string Title
        {
            get { return this.backingTitle; }
            set { this.backingTitle = value; }
        }

        public object NodeType
        {
            get { return this.backingNodeType; }
            set { this.backingNodeType = value; }
        }

        public Uri Image
        {
            get { return this.backingImage; }
            set { this.backingImage = value; }
        }

        public DataTemplate XamlIcon
        {
            get { return this.backingXamlTemplate; }
            set { this.backingXamlTemplate = value; }
        }

        /// <summary>
        /// The setter swaps the whole collection and accepts null, which would undo the empty
        /// collection made by the constructor.
        /// </summary>
        public ObservableCollection<TreeItem> Items
        {
            get { return this.backingItems; }
            set { this.backingItems = value; }
        }

        public bool AllowDrop
        {
            get { return this.backingAllowDrop; }
            set { this.backingAllowDrop = value; }
        }

        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        public SilentTreeItem()
        {
            // Starting with an empty collection lets callers add children at once without a null
            // check; adds and removes on it raise the collection's own change events.
            Items = new ObservableCollection<TreeItem>();
        }
    }
}
