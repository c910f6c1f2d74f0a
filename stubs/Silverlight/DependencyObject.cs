// Stand-in for Silverlight's dependency property system (System.Windows): values, defaults,
// change callbacks, ClearValue, attached properties, style values and bindings.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Windows.Threading;

namespace System.Windows
{
    /// <summary>
    /// Keeps each object's local values (where bindings also write), style values and animated
    /// values in separate stores, plus the binding expressions attached to it. GetValue reads
    /// animation first, then the local value, the style value, the inheritance parent for
    /// inheriting properties, and finally the registered default. Every store change compares the
    /// effective value before and after, and only a real change raises OnPropertyValueChanged, the
    /// metadata callback and PropertyValueChanged.
    /// </summary>
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) : this(defaultValue, null) { }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) : this(null, propertyChangedCallback) { }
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

    public sealed class DependencyProperty
    {
        public static readonly object UnsetValue = new object();
        static readonly List<DependencyProperty> registered = new List<DependencyProperty>();

        DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool attached)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            Metadata = metadata;
            IsAttached = attached;
            object value = metadata == null ? null : metadata.DefaultValue;
            if (value == null && propertyType.IsValueType)
                value = Activator.CreateInstance(propertyType);
            DefaultValue = value;
            lock (registered) registered.Add(this);
        }

        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        public Type OwnerType { get; private set; }
        public bool IsAttached { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }
        internal object DefaultValue { get; private set; }
        internal bool Inherits { get; set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, typeMetadata, false);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, defaultMetadata, true);
        }

        /// <summary>The property of that name registered by the type or one of its bases.</summary>
        internal static DependencyProperty Find(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                lock (registered)
                {
                    var found = registered.FirstOrDefault(p => p.OwnerType == t && p.Name == name);
                    if (found != null) return found;
                }
            }
            return null;
        }

        public override string ToString()
        {
            return OwnerType.Name + "." + Name;
        }
    }

    public abstract class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> localValues = new Dictionary<DependencyProperty, object>();
        readonly Dictionary<DependencyProperty, object> styleValues = new Dictionary<DependencyProperty, object>();
        readonly Dictionary<DependencyProperty, KeyValuePair<object, object>> animatedValues = new Dictionary<DependencyProperty, KeyValuePair<object, object>>();
        readonly Dictionary<DependencyProperty, BindingExpressionBase> bindings = new Dictionary<DependencyProperty, BindingExpressionBase>();

        /// <summary>Raised after any property's effective value changes (bindings listen to it).</summary>
        internal event Action<DependencyObject, DependencyProperty> PropertyValueChanged;

        public Dispatcher Dispatcher
        {
            get { return Deployment.Current.Dispatcher; }
        }

        /// <summary>The object an inheriting property (DataContext) takes its value from.</summary>
        internal virtual DependencyObject InheritanceParent
        {
            get { return null; }
        }

        DependencyObject templatedParent;

        /// <summary>The control whose template created this object, if any.</summary>
        internal DependencyObject TemplatedParent
        {
            get { return templatedParent; }
            set
            {
                templatedParent = value;
                OnTemplatedParentSet();
            }
        }

        internal virtual void OnTemplatedParentSet()
        {
        }

        public bool CheckAccess()
        {
            return Dispatcher.CheckAccess();
        }

        /// <summary>
        /// This stub reads from any thread, whereas Silverlight's GetValue throws
        /// UnauthorizedAccessException when it is called off the UI thread.
        /// </summary>
        public object GetValue(DependencyProperty dp)
        {
            if (dp == null) throw new ArgumentNullException("dp");
            KeyValuePair<object, object> animated;
            if (animatedValues.TryGetValue(dp, out animated)) return animated.Value;
            return GetBaseValue(dp);
        }

        /// <summary>The value without any running animation.</summary>
        internal object GetBaseValue(DependencyProperty dp)
        {
            object value;
            if (localValues.TryGetValue(dp, out value)) return value;
            if (styleValues.TryGetValue(dp, out value)) return value;
            if (dp.Inherits)
            {
                var parent = InheritanceParent;
                if (parent != null) return parent.GetValue(dp);
            }
            return dp.DefaultValue;
        }

        internal bool HasLocalValue(DependencyProperty dp)
        {
            return localValues.ContainsKey(dp);
        }

        /// <summary>
        /// Neither the value's type nor the calling thread is checked here; Silverlight's SetValue
        /// throws ArgumentException for a value of the wrong type and UnauthorizedAccessException
        /// off the UI thread.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            if (dp == null) throw new ArgumentNullException("dp");
            var binding = value as BindingExpressionBase;
            if (binding != null)
            {
                SetBindingExpression(dp, binding);
                return;
            }

            BindingExpressionBase existing;
            if (bindings.TryGetValue(dp, out existing) && !existing.IsUpdatingTarget)
            {
                // A local value replaces a one-way binding; a two-way binding carries it to its source.
                if (existing.IsTwoWay)
                {
                    SetEffective(dp, localValues, value);
                    existing.OnTargetChanged();
                    return;
                }
                bindings.Remove(dp);
                existing.Detach();
            }
            SetEffective(dp, localValues, value);
        }

        public void ClearValue(DependencyProperty dp)
        {
            BindingExpressionBase existing;
            if (bindings.TryGetValue(dp, out existing))
            {
                bindings.Remove(dp);
                existing.Detach();
            }
            ChangeStore(dp, () => localValues.Remove(dp));
        }

        internal BindingExpressionBase GetBindingExpressionBase(DependencyProperty dp)
        {
            BindingExpressionBase binding;
            return bindings.TryGetValue(dp, out binding) ? binding : null;
        }

        internal void SetBindingExpression(DependencyProperty dp, BindingExpressionBase binding)
        {
            BindingExpressionBase existing;
            if (bindings.TryGetValue(dp, out existing)) existing.Detach();
            bindings[dp] = binding;
            binding.Attach(this, dp);
        }

        /// <summary>Sets a value that a style's setter gives, below any local value.</summary>
        internal void SetStyleValue(DependencyProperty dp, object value)
        {
            if (value == DependencyProperty.UnsetValue)
                ChangeStore(dp, () => styleValues.Remove(dp));
            else
                SetEffective(dp, styleValues, value);
        }

        /// <summary>Holds the value a storyboard gives, above every other value, until the storyboard stops.</summary>
        internal void SetAnimatedValue(DependencyProperty dp, object storyboard, object value)
        {
            ChangeStore(dp, () => animatedValues[dp] = new KeyValuePair<object, object>(storyboard, value));
        }

        internal void ClearAnimatedValue(DependencyProperty dp, object storyboard)
        {
            KeyValuePair<object, object> animated;
            if (animatedValues.TryGetValue(dp, out animated) && animated.Key == storyboard)
                ChangeStore(dp, () => animatedValues.Remove(dp));
        }

        internal void SetValueFromBinding(DependencyProperty dp, object value)
        {
            SetEffective(dp, localValues, value);
        }

        void SetEffective(DependencyProperty dp, Dictionary<DependencyProperty, object> store, object value)
        {
            ChangeStore(dp, () => store[dp] = value);
        }

        void ChangeStore(DependencyProperty dp, Action change)
        {
            object oldValue = GetValue(dp);
            change();
            object newValue = GetValue(dp);
            if (!Equals(oldValue, newValue))
                RaisePropertyChanged(dp, oldValue, newValue);
        }

        internal void RaisePropertyChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            OnPropertyValueChanged(new DependencyPropertyChangedEventArgs(dp, oldValue, newValue));
            if (dp.Metadata != null && dp.Metadata.PropertyChangedCallback != null)
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(dp, oldValue, newValue));
            var handler = PropertyValueChanged;
            if (handler != null) handler(this, dp);
        }

        /// <summary>Called inside the stand-in for every effective value change, before callbacks.</summary>
        internal virtual void OnPropertyValueChanged(DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
