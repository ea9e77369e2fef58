// Stand-in for the Silverlight runtime (System.Windows): styles whose setters give an element its
// values, where the element sets none itself; resource dictionaries with merged dictionaries.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Windows
{
    public abstract class SetterBase : DependencyObject
    {
    }

    public sealed class Setter : SetterBase
    {
        public Setter()
        {
        }

        public Setter(DependencyProperty property, object value)
        {
            Property = property;
            Value = value;
        }

        public DependencyProperty Property { get; set; }
        public object Value { get; set; }
    }

    public sealed class SetterBaseCollection : Collection<SetterBase>
    {
    }

    public sealed class Style : DependencyObject
    {
        public Style()
        {
            Setters = new SetterBaseCollection();
        }

        public Style(Type targetType) : this()
        {
            TargetType = targetType;
        }

        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        public SetterBaseCollection Setters { get; private set; }

        internal void ApplyTo(DependencyObject target)
        {
            // The base style's setters run first and become local values, so a setter here for the
            // same property is skipped and the base value stays. In Silverlight the derived
            // style's setter wins.
            BasedOn?.ApplyTo(target);
            foreach (Setter setter in Setters)
            {
                if (setter.Property != null && target.ReadLocalValue(setter.Property) == DependencyProperty.UnsetValue)
                {
                    target.SetValue(setter.Property, setter.Value);
                }
            }
        }
    }

    public class ResourceDictionary : DependencyObject, IDictionary<object, object>, IDictionary
    {
        private readonly Dictionary<object, object> _items = new Dictionary<object, object>();
        private readonly Collection<ResourceDictionary> _merged = new Collection<ResourceDictionary>();

        public Collection<ResourceDictionary> MergedDictionaries
        {
            get { return _merged; }
        }

        public Uri Source { get; set; }

        /// <summary>
        /// The resource of that key here, else in the merged dictionaries (the last merged first); null when none has it.
        /// </summary>
        public object this[object key]
        {
            get
            {
                object value;
                if (_items.TryGetValue(key, out value))
                {
                    return value;
                }
                for (int i = _merged.Count - 1; i >= 0; i--)
                {
                    if (_merged[i].Contains(key))
                    {
                        return _merged[i][key];
                    }
                }
                return null;
            }
            set { _items[key] = value; }
        }

        public bool Contains(object key)
        {
            if (_items.ContainsKey(key))
            {
                return true;
            }
            foreach (var dictionary in _merged)
            {
                if (dictionary.Contains(key))
                {
                    return true;
                }
            }
            return false;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public ICollection<object> Keys
        {
            get { return _items.Keys; }
        }

        public ICollection<object> Values
        {
            get { return _items.Values; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(object key, object value)
        {
            _items.Add(key, value);
        }

        public bool ContainsKey(object key)
        {
            return Contains(key);
        }

        public bool Remove(object key)
        {
            return _items.Remove(key);
        }

        public bool TryGetValue(object key, out object value)
        {
            value = this[key];
            return Contains(key);
        }

        public void Add(KeyValuePair<object, object> item)
        {
            _items.Add(item.Key, item.Value);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public bool Contains(KeyValuePair<object, object> item)
        {
            return ((ICollection<KeyValuePair<object, object>>)_items).Contains(item);
        }

        public void CopyTo(KeyValuePair<object, object>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<object, object>>)_items).CopyTo(array, arrayIndex);
        }

        public bool Remove(KeyValuePair<object, object> item)
        {
            return ((ICollection<KeyValuePair<object, object>>)_items).Remove(item);
        }

        public IEnumerator<KeyValuePair<object, object>> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        void IDictionary.Remove(object key)
        {
            _items.Remove(key);
        }

        bool IDictionary.IsFixedSize
        {
            get { return false; }
        }

        ICollection IDictionary.Keys
        {
            get { return _items.Keys; }
        }

        ICollection IDictionary.Values
        {
            get { return _items.Values; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return _items; }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)_items).CopyTo(array, index);
        }
    }
}
