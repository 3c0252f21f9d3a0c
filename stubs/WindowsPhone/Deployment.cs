// Stand-in of System.Windows.DependencyObject, DependencyProperty and Deployment: every object shares the
// one UI dispatcher; dependency properties keep their values in the object, with their change callbacks.
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public DependencyProperty Property { get; internal set; }
        public object OldValue { get; internal set; }
        public object NewValue { get; internal set; }
    }

    public class PropertyMetadata
    {
        public object DefaultValue { get; private set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }

        public PropertyMetadata(object defaultValue) : this(defaultValue, null) { }

        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) : this(null, propertyChangedCallback) { }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }
    }

    public class DependencyProperty
    {
        public static readonly object UnsetValue = new object();

        internal string Name { get; private set; }
        internal Type PropertyType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty { Name = name, PropertyType = propertyType, Metadata = typeMetadata ?? new PropertyMetadata(null) };
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Register(name, propertyType, ownerType, defaultMetadata);
        }
    }

    public class DependencyObject
    {
        private static readonly Dispatcher uiDispatcher = new Dispatcher();
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        /// <summary>Attached and other XAML-only properties, by their XAML name (e.g. "Grid.Row").</summary>
        internal readonly Dictionary<string, object> XamlValues = new Dictionary<string, object>();

        public Dispatcher Dispatcher
        {
            get { return uiDispatcher; }
        }

        public bool CheckAccess()
        {
            return uiDispatcher.CheckAccess();
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return values.TryGetValue(dp, out value) ? value : dp.Metadata.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            values[dp] = value;
            // The value is stored without checking it against the registered PropertyType, while
            // Silverlight rejects a value of the wrong type.
            if (dp.Metadata.PropertyChangedCallback != null && !Equals(old, value))
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs { Property = dp, OldValue = old, NewValue = value });
        }

        public void ClearValue(DependencyProperty dp)
        {
            // No PropertyChangedCallback is raised here when the value falls back to the default,
            // unlike the phone, which calls it whenever the effective value changes.
            values.Remove(dp);
        }
    }

    public class Deployment : DependencyObject
    {
        private static readonly Deployment current = new Deployment();

        public static Deployment Current
        {
            get { return current; }
        }
    }
}
