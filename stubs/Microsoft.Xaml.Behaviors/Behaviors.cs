// Stand-in for the Microsoft.Xaml.Behaviors.Wpf package (not served by the registry): behaviors and
// trigger actions attached to a WPF element, with only the members the program calls.
using System.Collections.ObjectModel;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>Something that can be attached to one element at a time.</summary>
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }
        void Attach(DependencyObject dependencyObject);
        void Detach();
    }

    /// <summary>Attaches to one element of the type it was made for, and tells its subclass.</summary>
    public abstract class AttachableObject : DependencyObject, IAttachedObject
    {
        private readonly Type associatedType;
        private DependencyObject associatedObject;

        protected AttachableObject(Type associatedType)
        {
            this.associatedType = associatedType;
        }

        DependencyObject IAttachedObject.AssociatedObject => associatedObject;

        protected DependencyObject AssociatedObjectCore => associatedObject;

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == associatedObject) return;
            if (associatedObject != null)
                throw new InvalidOperationException("It is attached to another element already.");
            if (dependencyObject != null && !associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException($"It can only be attached to {associatedType.Name}.");
            associatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            if (associatedObject == null) return;
            OnDetaching();
            associatedObject = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }
    }

    public abstract class Behavior : AttachableObject
    {
        protected Behavior(Type associatedType) : base(associatedType) { }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T)) { }

        protected T AssociatedObject => (T)AssociatedObjectCore;
    }

    /// <summary>The behaviors of one element: an added behavior attaches to it, a removed one detaches.</summary>
    public sealed class BehaviorCollection : Collection<Behavior>
    {
        private readonly DependencyObject owner;

        internal BehaviorCollection(DependencyObject owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, Behavior item)
        {
            base.InsertItem(index, item);
            item.Attach(owner);
        }

        protected override void SetItem(int index, Behavior item)
        {
            this[index].Detach();
            base.SetItem(index, item);
            item.Attach(owner);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Detach();
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var behavior in this) behavior.Detach();
            base.ClearItems();
        }
    }

    public abstract class TriggerAction : AttachableObject
    {
        protected TriggerAction(Type associatedType) : base(associatedType) { }

        internal void CallInvoke(object parameter) => Invoke(parameter);

        protected abstract void Invoke(object parameter);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected TriggerAction() : base(typeof(T)) { }

        protected T AssociatedObject => (T)AssociatedObjectCore;
    }

    /// <summary>Runs its actions when the routed event named by <see cref="EventName"/> is raised on its element.</summary>
    public class EventTrigger : DependencyObject, IAttachedObject
    {
        private UIElement associatedObject;
        private RoutedEvent routedEvent;

        public EventTrigger() { }

        public EventTrigger(string eventName)
        {
            EventName = eventName;
        }

        /// <summary>
        /// EventName starts as null in this stub, so Attach throws unless it is set. The library's
        /// EventTrigger defaults it to Loaded.
        /// </summary>
        public string EventName { get; set; }

        public Collection<TriggerAction> Actions { get; } = new Collection<TriggerAction>();

        DependencyObject IAttachedObject.AssociatedObject => associatedObject;

        public void Attach(DependencyObject dependencyObject)
        {
            associatedObject = (UIElement)dependencyObject;
            // Only routed events are found here. The library's EventTrigger also binds ordinary
            // CLR events of the element.
            routedEvent = EventManager.GetRoutedEvents()
                .FirstOrDefault(e => e.Name == EventName && e.OwnerType.IsInstanceOfType(associatedObject))
                ?? throw new ArgumentException($"No routed event {EventName} on {dependencyObject.GetType().Name}.");
            foreach (var action in Actions) action.Attach(dependencyObject);
            associatedObject.AddHandler(routedEvent, new RoutedEventHandler(OnEvent));
        }

        public void Detach()
        {
            if (associatedObject == null) return;
            associatedObject.RemoveHandler(routedEvent, new RoutedEventHandler(OnEvent));
            foreach (var action in Actions) action.Detach();
            associatedObject = null;
        }

        private void OnEvent(object sender, RoutedEventArgs e)
        {
            foreach (var action in Actions) action.CallInvoke(e);
        }
    }

    /// <summary>The triggers of one element: an added trigger attaches to it, a removed one detaches.</summary>
    public sealed class TriggerCollection : Collection<EventTrigger>
    {
        private readonly DependencyObject owner;

        internal TriggerCollection(DependencyObject owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Replacing a trigger by index neither detaches the old trigger nor attaches the new one
        /// here, unlike the library's collection.
        /// </summary>
        protected override void InsertItem(int index, EventTrigger item)
        {
            base.InsertItem(index, item);
            item.Attach(owner);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Detach();
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var trigger in this) trigger.Detach();
            base.ClearItems();
        }
    }

    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

        private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj.GetValue(BehaviorsProperty) is not BehaviorCollection behaviors)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            if (obj.GetValue(TriggersProperty) is not TriggerCollection triggers)
            {
                triggers = new TriggerCollection(obj);
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }
    }
}
