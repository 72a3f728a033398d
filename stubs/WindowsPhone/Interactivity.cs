// Stand-in for Blend's System.Windows.Interactivity: behaviours attached to an element through
// Interaction.Behaviors; adding one to an element's collection attaches it to that element.
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace System.Windows.Interactivity
{
    public abstract partial class Behavior : DependencyObject
    {
        private readonly Type associatedType;
        protected Behavior(Type associatedType) { this.associatedType = associatedType; }

        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject != null && !associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException(GetType().Name + " cannot be attached to a " + dependencyObject.GetType().Name);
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

    public abstract partial class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T)) { }
        public new T AssociatedObject { get { return (T)base.AssociatedObject; } }
    }

    public sealed partial class BehaviorCollection : Collection<Behavior>
    {
        private readonly DependencyObject owner;
        internal BehaviorCollection(DependencyObject owner) { this.owner = owner; }
        protected override void InsertItem(int index, Behavior item) { base.InsertItem(index, item); item.Attach(owner); }
        protected override void RemoveItem(int index) { this[index].Detach(); base.RemoveItem(index); }
        protected override void SetItem(int index, Behavior item) { this[index].Detach(); base.SetItem(index, item); item.Attach(owner); }
        protected override void ClearItems() { foreach (Behavior b in this) b.Detach(); base.ClearItems(); }
    }

    public static partial class Interaction
    {
        public static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached("Behaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>The element's behaviours, an empty collection made on first asking.</summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            BehaviorCollection c = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (c == null)
            {
                c = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, c);
            }
            return c;
        }
    }
}
