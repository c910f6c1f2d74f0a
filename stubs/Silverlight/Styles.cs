// Stand-in for Silverlight's styles, setters, templates, resource dictionaries, theme styles
// (default styles by DefaultStyleKey) and the VisualStateManager (System.Windows).
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace System.Windows
{
    public abstract class SetterBase : DependencyObject
    {
    }

    public sealed class Setter : SetterBase
    {
        public Setter() { }
        public Setter(DependencyProperty property, object value) { Property = property; Value = value; }
        public DependencyProperty Property { get; set; }
        public object Value { get; set; }
    }

    public sealed class SetterBaseCollection : Collection<SetterBase>
    {
    }

    [ContentProperty("Setters")]
    public sealed class Style : DependencyObject
    {
        readonly SetterBaseCollection setters = new SetterBaseCollection();

        public Style() { }
        public Style(Type targetType) { TargetType = targetType; }

        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        public SetterBaseCollection Setters { get { return setters; } }

        internal void CollectValues(IDictionary<DependencyProperty, object> values)
        {
            if (BasedOn != null) BasedOn.CollectValues(values);
            foreach (var setter in setters.OfType<Setter>().Where(s => s.Property != null))
                values[setter.Property] = ValueConverter.ConvertTo(setter.Value, setter.Property.PropertyType);
        }
    }

    public abstract class FrameworkTemplate : DependencyObject
    {
        /// <summary>Builds the content for a templated parent (null for data templates).</summary>
        internal Func<DependencyObject, FrameworkElement> Factory { get; set; }

        internal FrameworkElement Instantiate(DependencyObject templatedParent)
        {
            return Factory == null ? null : Factory(templatedParent);
        }
    }

    public class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent()
        {
            return Instantiate(null);
        }
    }

    public sealed class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }

    public sealed class ItemsPanelTemplate : FrameworkTemplate
    {
    }

    public class ResourceDictionary : DependencyObject, IEnumerable
    {
        readonly Dictionary<object, object> items = new Dictionary<object, object>();
        readonly Collection<ResourceDictionary> merged = new Collection<ResourceDictionary>();

        public Collection<ResourceDictionary> MergedDictionaries { get { return merged; } }
        public int Count { get { return items.Count; } }
        public ICollection Keys { get { return items.Keys; } }

        public object this[object key]
        {
            get
            {
                object value;
                if (items.TryGetValue(key, out value)) return value;
                return merged.Reverse().Where(d => d.Contains(key)).Select(d => d[key]).FirstOrDefault();
            }
            set { items[key] = value; }
        }

        public void Add(object key, object value)
        {
            items.Add(key, value);
        }

        public bool Contains(object key)
        {
            return items.ContainsKey(key) || merged.Any(d => d.Contains(key));
        }

        public void Remove(object key)
        {
            items.Remove(key);
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    /// <summary>The default styles, keyed by type, that each assembly's Themes/generic.xaml gives.</summary>
    internal static class Themes
    {
        static readonly Dictionary<Reflection.Assembly, ResourceDictionary> loaded = new Dictionary<Reflection.Assembly, ResourceDictionary>();

        internal static Style Find(Type key)
        {
            ResourceDictionary theme;
            if (!loaded.TryGetValue(key.Assembly, out theme))
                loaded[key.Assembly] = theme = XamlLoader.LoadTheme(key.Assembly);
            return theme != null && theme.Contains(key) ? theme[key] as Style : null;
        }
    }

    [ContentProperty("Storyboard")]
    public sealed class VisualState : DependencyObject
    {
        public string Name { get; set; }
        public Storyboard Storyboard { get; set; }
    }

    /// <summary>
    /// This group has no Transitions collection and no CurrentStateChanging or CurrentStateChanged
    /// events, which Silverlight's VisualStateGroup has.
    /// </summary>
    [ContentProperty("States")]
    public sealed class VisualStateGroup : DependencyObject
    {
        readonly Collection<VisualState> states = new Collection<VisualState>();

        public string Name { get; set; }
        public IList States { get { return states; } }
        public VisualState CurrentState { get; internal set; }
        internal Collection<VisualState> StateList { get { return states; } }
    }

    public class VisualStateManager : DependencyObject
    {
        public static readonly DependencyProperty VisualStateGroupsProperty = DependencyProperty.RegisterAttached("VisualStateGroups", typeof(IList), typeof(VisualStateManager), null);

        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            var groups = (IList)obj.GetValue(VisualStateGroupsProperty);
            if (groups == null) obj.SetValue(VisualStateGroupsProperty, groups = new Collection<VisualStateGroup>());
            return groups;
        }

        /// <summary>Goes to the named state of the control's template; the state's storyboard is applied at once.</summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            // useTransitions is ignored and no VisualTransition runs: the old state's storyboard
            // is stopped and the new one is begun at once. Silverlight plays the group's
            // transitions when useTransitions is true.
            if (control == null) throw new ArgumentNullException("control");
            var root = control.TemplateRoot;
            if (root == null) return false;
            foreach (VisualStateGroup group in GetVisualStateGroups(root))
            {
                var state = group.StateList.FirstOrDefault(s => s.Name == stateName);
                if (state == null) continue;
                if (group.CurrentState == state) return true;
                if (group.CurrentState != null && group.CurrentState.Storyboard != null)
                    group.CurrentState.Storyboard.Stop();
                group.CurrentState = state;
                if (state.Storyboard != null) state.Storyboard.Begin(root);
                return true;
            }
            return false;
        }
    }
}
