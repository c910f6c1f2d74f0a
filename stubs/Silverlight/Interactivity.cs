// Stand-in for the Blend Interactivity SDK (System.Windows.Interactivity): behaviors and triggers
// attached to an element through Interaction.Behaviors and Interaction.Triggers.
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    public abstract class Behavior : DependencyObject
    {
        public DependencyObject AssociatedObject { get; private set; }

        /// <summary>
        /// No checks are made here. The SDK's Behavior throws InvalidOperationException when it is
        /// already attached to another element or is given an element not of the behavior's type.
        /// This stub fails only later, when Behavior&lt;T&gt;.AssociatedObject casts.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }

    public abstract class TriggerAction : DependencyObject
    {
        internal DependencyObject AssociatedObject { get; set; }

        protected abstract void Invoke(object parameter);

        internal void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
    }

    /// <summary>An action on the element that TargetName names, found from the trigger's element.</summary>
    public abstract class TargetedTriggerAction<T> : TriggerAction<T> where T : DependencyObject
    {
        public string TargetName { get; set; }

        protected T Target
        {
            get
            {
                var element = AssociatedObject as FrameworkElement;
                return TargetName == null ? AssociatedObject as T : element == null ? null : element.FindName(TargetName) as T;
            }
        }
    }

    [ContentProperty("Actions")]
    public abstract class TriggerBase : DependencyObject
    {
        readonly Collection<TriggerAction> actions = new Collection<TriggerAction>();

        public Collection<TriggerAction> Actions
        {
            get { return actions; }
        }

        public DependencyObject AssociatedObject { get; private set; }

        internal virtual void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
        }

        protected void InvokeActions(object parameter)
        {
            foreach (var action in actions)
            {
                action.AssociatedObject = AssociatedObject;
                action.CallInvoke(parameter);
            }
        }
    }

    /// <summary>Runs its actions when the element raises the event that EventName names.</summary>
    public class EventTrigger : TriggerBase
    {
        public string EventName { get; set; }

        internal override void Attach(DependencyObject dependencyObject)
        {
            base.Attach(dependencyObject);
            // EventName has no default and is read only at attach. The SDK's EventTrigger defaults
            // to Loaded and re-hooks the handler when EventName changes.
            var eventInfo = dependencyObject.GetType().GetEvent(EventName);
            var handler = GetType().GetMethod("OnEvent", BindingFlags.Instance | BindingFlags.NonPublic);
            eventInfo.AddEventHandler(dependencyObject, Delegate.CreateDelegate(eventInfo.EventHandlerType, this, handler));
        }

        void OnEvent(object sender, EventArgs e)
        {
            InvokeActions(e);
        }
    }

    /// <summary>The behaviors or triggers of one element: each is attached to it when added.</summary>
    public sealed class AttachedCollection<T> : Collection<T>
    {
        readonly DependencyObject owner;
        readonly Action<T, DependencyObject> attach;

        internal AttachedCollection(DependencyObject owner, Action<T, DependencyObject> attach)
        {
            this.owner = owner;
            this.attach = attach;
        }

        /// <summary>
        /// Only insertion attaches here. Unlike the SDK's collections, removing an item never
        /// detaches it, and replacing an item by index never attaches the new one.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            attach(item, owner);
        }
    }

    public static class Interaction
    {
        static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(AttachedCollection<Behavior>), typeof(Interaction), null);
        static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached("ShadowTriggers", typeof(AttachedCollection<TriggerBase>), typeof(Interaction), null);

        public static AttachedCollection<Behavior> GetBehaviors(DependencyObject obj)
        {
            return Get<Behavior>(obj, BehaviorsProperty, (behavior, owner) => behavior.Attach(owner));
        }

        public static AttachedCollection<TriggerBase> GetTriggers(DependencyObject obj)
        {
            return Get<TriggerBase>(obj, TriggersProperty, (trigger, owner) => trigger.Attach(owner));
        }

        static AttachedCollection<T> Get<T>(DependencyObject obj, DependencyProperty property, Action<T, DependencyObject> attach)
        {
            var collection = (AttachedCollection<T>)obj.GetValue(property);
            if (collection == null) obj.SetValue(property, collection = new AttachedCollection<T>(obj, attach));
            return collection;
        }
    }
}
