// Stand-in for the Silverlight runtime (System.Windows): dependency properties kept in a value store,
// with default values and changed callbacks. No binding engine, animation or rendering.
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) { PropertyChangedCallback = propertyChangedCallback; }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public class DependencyProperty
    {
        public static readonly object UnsetValue = new object();

        private static readonly Dictionary<Type, Dictionary<string, DependencyProperty>> _registered = new Dictionary<Type, Dictionary<string, DependencyProperty>>();

        private DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool attached)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            Metadata = metadata;
            IsAttached = attached;
        }

        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        public Type OwnerType { get; private set; }
        public bool IsAttached { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return Add(new DependencyProperty(name, propertyType, ownerType, typeMetadata, false));
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Add(new DependencyProperty(name, propertyType, ownerType, defaultMetadata, true));
        }

        private static DependencyProperty Add(DependencyProperty dp)
        {
            lock (_registered)
            {
                if (!_registered.TryGetValue(dp.OwnerType, out var byName))
                {
                    _registered[dp.OwnerType] = byName = new Dictionary<string, DependencyProperty>();
                }
                byName[dp.Name] = dp;
            }
            return dp;
        }

        /// <summary>
        /// The property of that name registered by the type or one of its bases (used by the XAML reader).
        /// </summary>
        internal static DependencyProperty Find(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                lock (_registered)
                {
                    if (_registered.TryGetValue(t, out var byName) && byName.TryGetValue(name, out var dp))
                    {
                        return dp;
                    }
                }
            }
            return null;
        }

        internal object GetDefaultValue()
        {
            if (Metadata != null && Metadata.DefaultValue != null)
            {
                return Metadata.DefaultValue;
            }
            return PropertyType.IsValueType && Nullable.GetUnderlyingType(PropertyType) == null ? Activator.CreateInstance(PropertyType) : null;
        }
    }

    public abstract class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.Current; }
        }

        public bool CheckAccess()
        {
            return Dispatcher.CheckAccess();
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            if (_values.TryGetValue(dp, out value))
            {
                return value;
            }
            return GetInheritedOrDefault(dp);
        }

        internal virtual object GetInheritedOrDefault(DependencyProperty dp)
        {
            return dp.GetDefaultValue();
        }

        public object ReadLocalValue(DependencyProperty dp)
        {
            object value;
            return _values.TryGetValue(dp, out value) ? value : DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Stores any value from any thread without checking that it fits PropertyType. Silverlight
        /// throws for a value of the wrong type and for a call made off the UI thread.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            _values[dp] = value;
            if (!Equals(old, value))
            {
                OnPropertyChanged(new DependencyPropertyChangedEventArgs(dp, old, value));
            }
        }

        public void ClearValue(DependencyProperty dp)
        {
            object old = GetValue(dp);
            if (_values.Remove(dp) && !Equals(old, GetValue(dp)))
            {
                OnPropertyChanged(new DependencyPropertyChangedEventArgs(dp, old, GetValue(dp)));
            }
        }

        internal virtual void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            e.Property.Metadata?.PropertyChangedCallback?.Invoke(this, e);
        }
    }
}
