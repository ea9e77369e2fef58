// Stand-in for the Silverlight SDK (System.Windows.Data): a view over a source collection, filtered by
// Filter and sorted by SortDescriptions (property values compared as IComparable); no paging or groups.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace System.Windows.Data
{
    public class PagedCollectionView : IEnumerable, INotifyCollectionChanged
    {
        private readonly IEnumerable _source;
        private Predicate<object> _filter;
        private List<object> _view = new List<object>();

        public PagedCollectionView(IEnumerable source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            _source = source;
            SortDescriptions = new SortDescriptionCollection();
            SortDescriptions.CollectionChanged += (s, e) => Refresh();
            var notifying = source as INotifyCollectionChanged;
            if (notifying != null)
            {
                notifying.CollectionChanged += (s, e) => Refresh();
            }
            Refresh();
        }

        /// <summary>
        /// Raised (as a reset) whenever the view is rebuilt.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public IEnumerable SourceCollection
        {
            get { return _source; }
        }

        public SortDescriptionCollection SortDescriptions { get; private set; }

        public Predicate<object> Filter
        {
            get { return _filter; }
            set
            {
                _filter = value;
                Refresh();
            }
        }

        /// <summary>
        /// The items in the view (filtered).
        /// </summary>
        public int Count
        {
            get { return _view.Count; }
        }

        /// <summary>
        /// The items in the view before paging; with no paging the same as Count.
        /// </summary>
        public int TotalItemCount
        {
            get { return _view.Count; }
        }

        /// <summary>
        /// The item at the index in the view (filtered and sorted).
        /// </summary>
        public object this[int index]
        {
            get { return _view[index]; }
        }

        public bool PassesFilter(object item)
        {
            return _filter == null || _filter(item);
        }

        public int IndexOf(object item)
        {
            return _view.IndexOf(item);
        }

        public bool Contains(object item)
        {
            return _view.Contains(item);
        }

        /// <summary>
        /// Removes the item from the source collection (which must be an IList).
        /// </summary>
        public void Remove(object item)
        {
            ((IList)_source).Remove(item);
            if (!(_source is INotifyCollectionChanged))
            {
                Refresh();
            }
        }

        public void Refresh()
        {
            IEnumerable<object> items = _source.Cast<object>().Where(PassesFilter);
            IOrderedEnumerable<object> sorted = null;
            foreach (var sort in SortDescriptions)
            {
                var key = new Func<object, object>(o => ValueOf(o, sort.PropertyName));
                bool down = sort.Direction == ListSortDirection.Descending;
                sorted = sorted == null
                    ? (down ? items.OrderByDescending(key, Comparer<object>.Default) : items.OrderBy(key, Comparer<object>.Default))
                    : (down ? sorted.ThenByDescending(key, Comparer<object>.Default) : sorted.ThenBy(key, Comparer<object>.Default));
            }
            _view = (sorted ?? items).ToList();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public IEnumerator GetEnumerator()
        {
            return _view.GetEnumerator();
        }

        private static object ValueOf(object item, string propertyName)
        {
            if (item == null || string.IsNullOrEmpty(propertyName))
            {
                return item;
            }
            var property = item.GetType().GetProperty(propertyName);
            return property == null ? null : property.GetValue(item, null);
        }
    }
}
