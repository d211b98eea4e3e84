// Stand-in for System.Windows.Interactivity: Behavior, Behavior<T>, BehaviorCollection and Interaction.GetBehaviors.
using System.Collections.ObjectModel;

namespace System.Windows.Interactivity
{
    /// <summary>Logic attached to one element; OnAttached runs once the element is known, OnDetaching before it is let go.</summary>
    public abstract class Behavior : DependencyObject
    {
        private readonly Type _associatedType;

        protected Behavior(Type associatedType)
        {
            _associatedType = associatedType;
        }

        protected DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObject) return;
            if (AssociatedObject != null) throw new InvalidOperationException("A behavior can be attached to one element only.");
            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException($"This behavior attaches to {_associatedType.Name}, not to {dependencyObject.GetType().Name}.");
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary>The behaviors of one element: each is attached when added and detached when removed.</summary>
    public sealed class BehaviorCollection : Collection<Behavior>
    {
        private readonly DependencyObject _associatedObject;

        internal BehaviorCollection(DependencyObject associatedObject)
        {
            _associatedObject = associatedObject;
        }

        protected override void InsertItem(int index, Behavior item)
        {
            base.InsertItem(index, item);
            item.Attach(_associatedObject);
        }

        protected override void SetItem(int index, Behavior item)
        {
            this[index].Detach();
            base.SetItem(index, item);
            item.Attach(_associatedObject);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            item.Detach();
        }

        protected override void ClearItems()
        {
            foreach (var item in this) item.Detach();
            base.ClearItems();
        }
    }

    public static class Interaction
    {
        private static readonly DependencyProperty ShadowBehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>The element's behavior collection, made on first use.</summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            var behaviors = (BehaviorCollection)obj.GetValue(ShadowBehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(ShadowBehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
