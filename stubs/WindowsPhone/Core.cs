// Stand-in for the Silverlight runtime of Windows Phone 7: the dependency property system, the
// element base classes and the value types of System.Windows. Plain: properties keep what is set.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public partial class PropertyMetadata
    {
        public object DefaultValue { get; private set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback) { DefaultValue = defaultValue; PropertyChangedCallback = propertyChangedCallback; }
    }

    public partial struct DependencyPropertyChangedEventArgs
    {
        public object NewValue { get; internal set; }
    }

    public partial class DependencyProperty
    {
        public static readonly object UnsetValue = new object();
        internal static readonly List<DependencyProperty> All = new List<DependencyProperty>();
        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        public Type OwnerType { get; private set; }
        public PropertyMetadata Metadata { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            DependencyProperty dp = new DependencyProperty { Name = name, PropertyType = propertyType, OwnerType = ownerType, Metadata = typeMetadata };
            lock (All) All.Add(dp);
            return dp;
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Register(name, propertyType, ownerType, defaultMetadata);
        }

        internal object GetDefault()
        {
            if (Metadata != null && Metadata.DefaultValue != null)
                return Metadata.DefaultValue;
            return PropertyType.IsValueType ? Activator.CreateInstance(PropertyType) : null;
        }

        internal static DependencyProperty Find(Type type, string name)
        {
            lock (All)
            {
                for (Type t = type; t != null; t = t.BaseType)
                    foreach (DependencyProperty dp in All)
                        if (dp.OwnerType == t && dp.Name == name)
                            return dp;
            }
            return null;
        }
    }

    public partial class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher { get { return Deployment.Current.Dispatcher; } }

        public object GetValue(DependencyProperty dp)
        {
            object v;
            if (values.TryGetValue(dp, out v))
                return v;
            return dp.GetDefault();
        }

        public object ReadLocalValue(DependencyProperty dp)
        {
            object v;
            return values.TryGetValue(dp, out v) ? v : DependencyProperty.UnsetValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            values[dp] = value;
            // Silverlight also hands the callback the old value and the property, but these event
            // args carry only NewValue. The callback is skipped when old and new are equal by
            // Equals, so setting a value equal to the default on a property never set raises
            // nothing.
            if (dp.Metadata != null && dp.Metadata.PropertyChangedCallback != null && !Equals(old, value))
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs { NewValue = value });
        }

    }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    /// <summary>
    /// Silverlight's TextAlignment also has Left, Right and Justify; only Center exists here.
    /// </summary>
    public enum TextAlignment { Center }
    /// <summary>
    /// Silverlight's TextWrapping also has NoWrap; only Wrap exists here.
    /// </summary>
    public enum TextWrapping { Wrap }

    public partial struct Point
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Point(double x, double y) : this() { X = x; Y = y; }
        public override string ToString() { return X + "," + Y; }
    }

    public partial struct Size
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public Size(double width, double height) : this() { Width = width; Height = height; }
    }

    public partial struct Rect
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// Silverlight's Rect throws on a negative width or height; this constructor stores any
        /// value unchecked.
        /// </summary>
        public Rect(double x, double y, double width, double height) : this() { X = x; Y = y; Width = width; Height = height; }
        public Rect(Point p1, Point p2) : this(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), Math.Abs(p2.X - p1.X), Math.Abs(p2.Y - p1.Y)) { }
        public double Left { get { return X; } }
        public double Top { get { return Y; } }
        public double Right { get { return X + Width; } }
        public double Bottom { get { return Y + Height; } }
        public override string ToString() { return X + "," + Y + "," + Width + "," + Height; }
    }

    public partial struct Thickness
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength) { }
        public Thickness(double left, double top, double right, double bottom) : this() { Left = left; Top = top; Right = right; Bottom = bottom; }
    }

    /// <summary>The UI thread's dispatcher, reached from any thread (Deployment.Current.Dispatcher).</summary>
    public partial class Deployment : DependencyObject
    {
        private static readonly Deployment current = new Deployment();
        internal readonly Dispatcher UIDispatcher = new Dispatcher();
        public static Deployment Current { get { return current; } }
        public new Dispatcher Dispatcher { get { return UIDispatcher; } }
    }

    public partial class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public partial class SizeChangedEventArgs : RoutedEventArgs
    {
        public Size NewSize { get; internal set; }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public partial class ResourceDictionary : Dictionary<object, object>
    {
        public bool Contains(object key) { return ContainsKey(key); }
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// The one UI thread's queue. BeginInvoke queues; the device pumps the queue on the thread that
    /// created it (RunPending).
    /// </summary>
    public partial class Dispatcher
    {
        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly object gate = new object();
        public void BeginInvoke(Action a) { lock (gate) { queue.Enqueue(a); System.Threading.Monitor.PulseAll(gate); } }

        public void BeginInvoke(Delegate d, params object[] args) { BeginInvoke(() => d.DynamicInvoke(args)); }

        internal int Pending { get { lock (gate) return queue.Count; } }

        /// <summary>Runs what is queued now; returns whether anything ran.</summary>
        public bool RunPending()
        {
            bool ran = false;
            while (true)
            {
                Action a;
                lock (gate)
                {
                    if (queue.Count == 0)
                        return ran;
                    a = queue.Dequeue();
                }
                a();
                ran = true;
            }
        }

        /// <summary>Waits up to the timeout for something to be queued.</summary>
        public void WaitForWork(int milliseconds)
        {
            lock (gate)
                if (queue.Count == 0)
                    System.Threading.Monitor.Wait(gate, milliseconds);
        }
    }
}
