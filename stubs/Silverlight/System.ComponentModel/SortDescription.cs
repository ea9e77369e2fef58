// Stand-in for the Silverlight runtime (System.ComponentModel): a sort by one property name and the
// collection of them that a collection view sorts by.
using System.Collections.ObjectModel;

namespace System.ComponentModel
{
    public struct SortDescription
    {
        public SortDescription(string propertyName, ListSortDirection direction)
        {
            PropertyName = propertyName;
            Direction = direction;
        }

        public string PropertyName { get; set; }

        public ListSortDirection Direction { get; set; }

        public static bool operator ==(SortDescription a, SortDescription b)
        {
            return a.PropertyName == b.PropertyName && a.Direction == b.Direction;
        }

        public static bool operator !=(SortDescription a, SortDescription b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is SortDescription && this == (SortDescription)obj;
        }

        public override int GetHashCode()
        {
            return (PropertyName ?? string.Empty).GetHashCode() ^ Direction.GetHashCode();
        }
    }

    /// <summary>
    /// The sorts of a view; the view re-sorts whenever the collection changes.
    /// </summary>
    public class SortDescriptionCollection : ObservableCollection<SortDescription>
    {
    }
}
