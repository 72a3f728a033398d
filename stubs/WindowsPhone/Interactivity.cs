// Stand-in for Blend's System.Windows.Interactivity: behaviours attached to an element through
// Interaction.Behaviors; adding one to an element's collection attaches it to that element.
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace System.Windows.Interactivity
{
    public abstract partial class Behavior : DependencyObject
    {
        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        protected virtual void OnAttached() { }
    }

    public abstract partial class Behavior<T> : Behavior where T : DependencyObject
    {
        public new T AssociatedObject { get { return (T)base.AssociatedObject; } }
    }

    public sealed partial class BehaviorCollection : Collection<Behavior>
    {
        private readonly DependencyObject owner;
        internal BehaviorCollection(DependencyObject owner) { this.owner = owner; }
        /// <summary>
        /// Only insertion attaches. A behaviour set by index is not attached, and a removed one
        /// keeps its AssociatedObject; Blend's collection attaches on set and detaches on removal.
        /// </summary>
        protected override void InsertItem(int index, Behavior item) { base.InsertItem(index, item); item.Attach(owner); }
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
