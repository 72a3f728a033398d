// Stand-in for Silverlight's XAML loading (PLATFORM.md rule 2): Application.LoadComponent reads the
// .xaml its assembly embeds and builds the tree on the component; {StaticResource} and {Binding};
// and the phone theme's resources that the stand-in Application comes with.
//
// For the device and the tests:
//   XamlLoader.UpdateBindings()  evaluates every live {Binding} again against the DataContext its
//                                element inherits (up the visual tree, and where an element is out
//                                of it, e.g. a MenuItem of a ContextMenu attached to a Border, up the
//                                XAML that nests it). LoadComponent and UIThread.Pump call it; call
//                                it also after setting a DataContext outside the pump.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public partial class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
        public XamlParseException(string message, Exception innerException) : base(message, innerException) { }
    }
}

namespace System.Windows
{
    public partial class Application
    {
        /// <summary>Builds the tree of the XAML at resourceLocator ("/Assembly;component/File.xaml") on component.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        /// <summary>The phone's theme resources (dark theme, blue accent) that the project uses.</summary>
        internal static ResourceDictionary ThemeResources()
        {
            // The emulator supplies a fixed dark theme with a blue accent and a short list of
            // keys. On the phone, theme resources follow the user's theme and accent settings and
            // cover many more keys.
            Color accent = Color.FromArgb(255, 0x1B, 0xA1, 0xE2);
            ResourceDictionary r = new ResourceDictionary();
            r["PhoneAccentColor"] = accent;
            r["PhoneAccentBrush"] = new SolidColorBrush(accent);
            r["PhoneForegroundBrush"] = new SolidColorBrush(Colors.White);
            r["PhoneBackgroundBrush"] = new SolidColorBrush(Colors.Black);
            r["PhoneChromeBrush"] = new SolidColorBrush(Color.FromArgb(255, 0x1F, 0x1F, 0x1F));
            r["PhoneFontFamilyNormal"] = new FontFamily("Segoe WP");
            r["PhoneFontSizeNormal"] = 20.0;
            // These text styles are empty styles with no setters, so they change no font or size.
            // On the phone, they set the theme's font family, size and foreground.
            r["PhoneTextNormalStyle"] = new Style(typeof(TextBlock));
            r["PhoneTextSmallStyle"] = new Style(typeof(TextBlock));
            r["PhoneTextTitle1Style"] = new Style(typeof(TextBlock));
            r["PhoneTextTitle2Style"] = new Style(typeof(TextBlock));
            return r;
        }

        partial void AddThemeResources()
        {
            foreach (KeyValuePair<object, object> kv in ThemeResources())
                Resources[kv.Key] = kv.Value;
        }

        partial void AddThemeResources();
    }

    /// <summary>Builds element trees from XAML by reflection; see the top of this file.</summary>
    internal sealed class XamlLoader
    {
        private const string PresentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string DesignNs = "http://schemas.microsoft.com/expression/blend/2008";
        private const string CompatibilityNs = "http://schemas.openxmlformats.org/markup-compatibility/2006";
        private static readonly string[] DefaultNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes", "System.Windows.Media", "System.Windows.Media.Imaging" };
        private static readonly string[] ContentProperties = { "Children", "Child", "Content", "Items", "GradientStops", "Behaviors", "ApplicationLifetimeObjects" };
        private static readonly ConcurrentDictionary<string, Type> types = new ConcurrentDictionary<string, Type>();
        private static readonly ConditionalWeakTable<object, object> xamlParents = new ConditionalWeakTable<object, object>();
        private static readonly ResourceDictionary theme = Application.ThemeResources();

        private readonly object component;
        private readonly Assembly home;
        private readonly string file;
        private readonly Dictionary<string, object> names = new Dictionary<string, object>();
        /// <summary>The objects whose XAML encloses the one being built, outermost first.</summary>
        private readonly List<object> nesting = new List<object>();

        private XamlLoader(object component, Assembly home, string file)
        {
            this.component = component;
            this.home = home;
            this.file = file;
        }

        internal static void Load(object component, Uri uri)
        {
            string s = uri.OriginalString;
            int c = s.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            Assembly asm = component.GetType().Assembly;
            if (c >= 0)
                asm = FindAssembly(s.Substring(0, c).TrimStart('/'), asm) ?? asm;
            // The embedded XAML is looked up by its bare file name, so any folder in the component
            // path is dropped. Silverlight resolves the whole component path.
            string file = Path.GetFileName(c >= 0 ? s.Substring(c + 11) : s);
            XDocument doc;
            using (Stream st = asm.GetManifestResourceStream(file))
            {
                if (st == null)
                    throw new XamlParseException("no embedded XAML " + file + " in " + asm.GetName().Name);
                doc = XDocument.Load(st, LoadOptions.SetLineInfo);
            }
            XamlLoader loader = new XamlLoader(component, asm, file);
            FrameworkElement fe = component as FrameworkElement;
            if (fe != null)
                fe.NameScope = loader.names;
            loader.Fill(component, doc.Root);
            UpdateBindings();
        }

        private static Assembly FindAssembly(string name, Assembly home)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                if (a.GetName().Name == name)
                    return a;
            try { return Assembly.Load(new AssemblyName(name)); }
            catch (IOException) { return null; }
        }

        private XamlParseException Error(XObject at, string message, Exception inner = null)
        {
            System.Xml.IXmlLineInfo li = at;
            string where = file + (li != null && li.HasLineInfo() ? "(" + li.LineNumber + ")" : "");
            return new XamlParseException(where + ": " + message, inner);
        }

        // ---- building -------------------------------------------------------------------

        /// <summary>Sets the element's attributes on obj, then its property elements and content.</summary>
        private void Fill(object obj, XElement e)
        {
            nesting.Add(obj);
            foreach (XAttribute a in e.Attributes())
                SetAttribute(obj, e, a);
            foreach (XNode n in e.Nodes())
            {
                XElement c = n as XElement;
                if (c == null)
                    continue;
                if (c.Name.LocalName.Contains("."))
                    PropertyElement(obj, c);
                else
                    AddContent(obj, Create(c), c);
            }
            nesting.RemoveAt(nesting.Count - 1);
        }

        private object Create(XElement e)
        {
            Type t = ResolveType(e.Name, e);
            if (t.IsValueType || t == typeof(string))
                return ConvertString(e.Value.Trim(), t, e);
            object o;
            try { o = Activator.CreateInstance(t); }
            catch (TargetInvocationException ex) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); throw; }
            catch (MissingMethodException ex) { throw Error(e, t.FullName + " cannot be made from XAML", ex); }
            xamlParents.AddOrUpdate(o, nesting[nesting.Count - 1]);
            Fill(o, e);
            return o;
        }

        private void SetAttribute(object obj, XElement e, XAttribute a)
        {
            if (a.IsNamespaceDeclaration)
                return;
            string local = a.Name.LocalName;
            if (a.Name.NamespaceName == DesignNs || a.Name.NamespaceName == CompatibilityNs)
                return;
            // Apart from x:Name, every attribute in the XAML namespace is skipped here, including
            // x:Key and x:Class. Silverlight uses x:Key to key entries of a resource dictionary.
            if (a.Name.NamespaceName == XamlNs)
            {
                if (local == "Name")
                    RegisterName(obj, a.Value);
                return;
            }
            int dot = local.IndexOf('.');
            if (dot > 0)
            {
                XNamespace ns = a.Name.Namespace == XNamespace.None ? e.GetDefaultNamespace() : a.Name.Namespace;
                Type owner = ResolveType(ns + local.Substring(0, dot), a);
                SetAttached(owner, local.Substring(dot + 1), obj, a.Value, a);
                return;
            }
            if (local == "Name" && a.Name.Namespace == XNamespace.None && obj is FrameworkElement)
            {
                RegisterName(obj, a.Value);
                return;
            }
            EventInfo ev = obj.GetType().GetEvent(local, BindingFlags.Public | BindingFlags.Instance);
            if (ev != null)
            {
                WireEvent(obj, ev, a.Value, a);
                return;
            }
            SetMember(obj, local, a.Value, a);
        }

        private void RegisterName(object obj, string name)
        {
            names[name] = obj;
            PropertyInfo p = FindProperty(obj.GetType(), "Name");
            if (p != null && p.CanWrite && p.PropertyType == typeof(string))
                p.SetValue(obj, name);
        }

        private void WireEvent(object obj, EventInfo ev, string handler, XObject at)
        {
            for (Type t = component.GetType(); t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != handler)
                        continue;
                    Delegate d = Delegate.CreateDelegate(ev.EventHandlerType, component, m, false);
                    if (d != null)
                    {
                        ev.AddEventHandler(obj, d);
                        return;
                    }
                }
            throw Error(at, component.GetType().Name + " has no method " + handler + " for " + ev.Name);
        }

        /// <summary>A plain attribute: a property (or a registered dependency property) of obj.</summary>
        private void SetMember(object obj, string name, string raw, XObject at)
        {
            PropertyInfo p = FindProperty(obj.GetType(), name);
            DependencyProperty dp = p == null ? DependencyProperty.Find(obj.GetType(), name) : null;
            if (p == null && (dp == null || !(obj is DependencyObject)))
                throw Error(at, obj.GetType().Name + " has no property " + name);
            Type type = p != null ? p.PropertyType : dp.PropertyType;
            object value;
            if (IsMarkup(raw))
            {
                string kind;
                List<KeyValuePair<string, string>> args = ParseMarkup(raw, out kind);
                if (kind == "Binding")
                {
                    string path = "";
                    foreach (KeyValuePair<string, string> kv in args)
                        if (kv.Key == null || kv.Key == "Path")
                            path = kv.Value;
                    // Only the path is kept from a {Binding}. Mode, Converter, ElementName and
                    // other arguments are parsed and then discarded. The value is refreshed only
                    // when UpdateBindings runs. In Silverlight, a binding also follows
                    // PropertyChanged and honours those arguments.
                    AddBinding(new XamlBinding { Target = new WeakReference<object>(obj), Property = p, Dp = dp, Path = path });
                    return;
                }
                value = MarkupValue(kind, args, at);
            }
            else
                value = ConvertString(raw, type, at);
            Assign(obj, p, dp, value, at);
        }

        private void Assign(object obj, PropertyInfo p, DependencyProperty dp, object value, XObject at)
        {
            Type type = p != null ? p.PropertyType : dp.PropertyType;
            value = Coerce(value, type, at);
            if (p != null)
            {
                if (!p.CanWrite)
                    throw Error(at, obj.GetType().Name + "." + p.Name + " cannot be set");
                p.SetValue(obj, value);
            }
            else
                ((DependencyObject)obj).SetValue(dp, value);
        }

        /// <summary>Owner.Property given to obj: the owner's static SetProperty, else its dependency property.</summary>
        private void SetAttached(Type owner, string prop, object obj, object value, XObject at)
        {
            MethodInfo set = owner.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "Set" + prop && m.GetParameters().Length == 2 && m.GetParameters()[0].ParameterType.IsInstanceOfType(obj));
            Type type;
            DependencyProperty dp = null;
            if (set != null)
                type = set.GetParameters()[1].ParameterType;
            else
            {
                dp = DependencyProperty.Find(owner, prop);
                if (dp == null || !(obj is DependencyObject))
                    throw Error(at, owner.Name + "." + prop + " cannot be set on " + obj.GetType().Name);
                type = dp.PropertyType;
            }
            string raw = value as string;
            if (raw != null)
            {
                if (IsMarkup(raw))
                {
                    string kind;
                    List<KeyValuePair<string, string>> args = ParseMarkup(raw, out kind);
                    value = MarkupValue(kind, args, at);
                }
                else
                    value = ConvertString(raw, type, at);
            }
            value = Coerce(value, type, at);
            if (set != null)
                set.Invoke(null, new object[] { obj, value });
            else
                ((DependencyObject)obj).SetValue(dp, value);
        }

        /// <summary>&lt;Type.Property&gt;: a property of obj, or an attached property of Type given to obj.</summary>
        private void PropertyElement(object obj, XElement pe)
        {
            string local = pe.Name.LocalName;
            int dot = local.IndexOf('.');
            Type owner = ResolveType(pe.Name.Namespace + local.Substring(0, dot), pe);
            string prop = local.Substring(dot + 1);
            List<KeyValuePair<XElement, object>> items = new List<KeyValuePair<XElement, object>>();
            foreach (XElement c in pe.Elements())
                items.Add(new KeyValuePair<XElement, object>(c, Create(c)));
            string text = items.Count == 0 ? pe.Value.Trim() : null;

            PropertyInfo p = owner.IsInstanceOfType(obj) ? FindProperty(obj.GetType(), prop) : null;
            if (p != null)
            {
                if (items.Count == 0)
                {
                    if (text.Length > 0)
                        Assign(obj, p, null, ConvertString(text, p.PropertyType, pe), pe);
                    return;
                }
                if (items.Count == 1 && p.CanWrite && p.PropertyType.IsInstanceOfType(items[0].Value))
                {
                    p.SetValue(obj, items[0].Value);
                    return;
                }
                object current = p.GetValue(obj);
                if (current == null)
                    throw Error(pe, obj.GetType().Name + "." + prop + " is null and cannot take items");
                foreach (KeyValuePair<XElement, object> kv in items)
                    AddTo(current, kv.Value, kv.Key);
                return;
            }
            if (items.Count == 1)
            {
                MethodInfo set = owner.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(m => m.Name == "Set" + prop && m.GetParameters().Length == 2 && m.GetParameters()[1].ParameterType.IsInstanceOfType(items[0].Value));
                if (set != null)
                {
                    set.Invoke(null, new object[] { obj, items[0].Value });
                    return;
                }
            }
            MethodInfo get = owner.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "Get" + prop && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(obj));
            if (get != null && items.Count > 0)
            {
                object collection = get.Invoke(null, new object[] { obj });
                foreach (KeyValuePair<XElement, object> kv in items)
                    AddTo(collection, kv.Value, kv.Key);
                return;
            }
            if (items.Count == 0 && text.Length > 0)
            {
                SetAttached(owner, prop, obj, text, pe);
                return;
            }
            if (items.Count == 0)
                return;
            throw Error(pe, local + " cannot be given to " + obj.GetType().Name);
        }

        /// <summary>A child element: added to or set as obj's content property.</summary>
        private void AddContent(object obj, object child, XElement c)
        {
            // The content property is chosen by trying this fixed list of property names in order.
            // Silverlight takes it from the class's ContentProperty attribute.
            foreach (string name in ContentProperties)
            {
                PropertyInfo p = FindProperty(obj.GetType(), name);
                if (p == null)
                    continue;
                object current = p.CanRead ? p.GetValue(obj) : null;
                if (current != null && !(current is string) && !(current is UIElement) && AddMethod(current, child) != null)
                {
                    AddTo(current, child, c);
                    return;
                }
                if (p.CanWrite)
                {
                    Assign(obj, p, null, child, c);
                    return;
                }
            }
            if (AddMethod(obj, child) != null)
            {
                AddTo(obj, child, c);
                return;
            }
            throw Error(c, obj.GetType().Name + " cannot hold " + child.GetType().Name);
        }

        private static MethodInfo AddMethod(object collection, object item)
        {
            return collection.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(item));
        }

        private void AddTo(object collection, object item, XElement at)
        {
            MethodInfo add = AddMethod(collection, item);
            if (add != null)
            {
                add.Invoke(collection, new[] { item });
                return;
            }
            IList l = collection as IList;
            if (l == null)
                throw Error(at, collection.GetType().Name + " cannot take " + item.GetType().Name);
            l.Add(item);
        }

        // ---- markup extensions and resources --------------------------------------------

        private static bool IsMarkup(string raw) { return raw.StartsWith("{") && !raw.StartsWith("{}"); }

        /// <summary>"{Kind a, B=b}" into its kind and its arguments (key null when positional).</summary>
        private static List<KeyValuePair<string, string>> ParseMarkup(string raw, out string kind)
        {
            string body = raw.Trim().Substring(1, raw.Trim().Length - 2).Trim();
            int sp = body.IndexOfAny(new[] { ' ', ',' });
            kind = sp < 0 ? body : body.Substring(0, sp);
            string rest = sp < 0 ? "" : body.Substring(sp + 1);
            List<KeyValuePair<string, string>> args = new List<KeyValuePair<string, string>>();
            int depth = 0, start = 0;
            for (int i = 0; i <= rest.Length; i++)
            {
                if (i < rest.Length && rest[i] == '{') depth++;
                else if (i < rest.Length && rest[i] == '}') depth--;
                else if (i == rest.Length || (rest[i] == ',' && depth == 0))
                {
                    string part = rest.Substring(start, i - start).Trim();
                    start = i + 1;
                    if (part.Length == 0)
                        continue;
                    int eq = part.IndexOf('=');
                    if (eq > 0 && !part.StartsWith("{"))
                        args.Add(new KeyValuePair<string, string>(part.Substring(0, eq).Trim(), part.Substring(eq + 1).Trim()));
                    else
                        args.Add(new KeyValuePair<string, string>(null, part));
                }
            }
            return args;
        }

        private object MarkupValue(string kind, List<KeyValuePair<string, string>> args, XObject at)
        {
            // StaticResource is the only markup extension this loader understands; anything else
            // throws, including {x:Null} and {TemplateBinding}. Silverlight accepts those.
            if (kind == "StaticResource" && args.Count > 0)
                return FindResource(args[0].Value, at);
            throw Error(at, "{" + kind + "} is not understood here");
        }

        private object FindResource(string key, XObject at)
        {
            // Lookup checks only the application's resources and then the emulator's theme.
            // Silverlight first searches the Resources of the element and its parents.
            if (Application.Current != null && Application.Current.Resources.Contains(key))
                return Application.Current.Resources[key];
            if (theme.Contains(key))
                return theme[key];
            throw Error(at, "no resource " + key);
        }

        // ---- bindings -------------------------------------------------------------------

        private sealed class XamlBinding
        {
            public WeakReference<object> Target;
            public PropertyInfo Property;
            public DependencyProperty Dp;
            public string Path;
        }

        private static readonly List<XamlBinding> bindings = new List<XamlBinding>();

        private static void AddBinding(XamlBinding b) { lock (bindings) bindings.Add(b); }

        /// <summary>Sets every live bound property from its path on the DataContext its element inherits.</summary>
        internal static void UpdateBindings()
        {
            List<XamlBinding> live;
            lock (bindings)
            {
                object dummy;
                bindings.RemoveAll(b => !b.Target.TryGetTarget(out dummy));
                live = new List<XamlBinding>(bindings);
            }
            foreach (XamlBinding b in live)
            {
                object target;
                if (!b.Target.TryGetTarget(out target))
                    continue;
                object dc = DataContextOf(target);
                if (dc == null)
                    continue;
                object value = dc;
                foreach (string part in b.Path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    PropertyInfo p = value == null ? null : FindProperty(value.GetType(), part);
                    value = p != null ? p.GetValue(value) : null;
                }
                Type type = b.Property != null ? b.Property.PropertyType : b.Dp.PropertyType;
                // A value whose type does not fit the target property is silently skipped and not
                // converted. Silverlight binding applies default type conversion, for example from
                // a number to a string.
                if (value != null && !type.IsInstanceOfType(value))
                    continue;
                if (b.Property != null)
                {
                    if (!Equals(b.Property.GetValue(target), value))
                        b.Property.SetValue(target, value);
                }
                else if (!Equals(((DependencyObject)target).GetValue(b.Dp), value))
                    ((DependencyObject)target).SetValue(b.Dp, value);
            }
        }

        /// <summary>The DataContext set nearest to o: up the visual tree, and up the XAML where o is out of it.</summary>
        private static object DataContextOf(object o)
        {
            for (object cur = o; cur != null; )
            {
                FrameworkElement fe = cur as FrameworkElement;
                if (fe != null)
                {
                    object v = fe.ReadLocalValue(FrameworkElement.DataContextProperty);
                    if (v != DependencyProperty.UnsetValue)
                        return v;
                }
                UIElement ue = cur as UIElement;
                object next = ue != null ? ue.VisualParent : null;
                if (next == null && !xamlParents.TryGetValue(cur, out next))
                    next = null;
                cur = next;
            }
            return null;
        }

        // ---- types and values -----------------------------------------------------------

        private Type ResolveType(XName name, XObject at)
        {
            string ns = name.NamespaceName;
            string key = ns + "|" + name.LocalName;
            Type t;
            if (types.TryGetValue(key, out t))
                return t;
            List<string> candidates = new List<string>();
            if (ns == PresentationNs || ns == "")
                foreach (string n in DefaultNamespaces)
                    candidates.Add(n + "." + name.LocalName);
            else if (ns.StartsWith("clr-namespace:"))
                candidates.Add(ns.Substring(14).Split(';')[0].Trim() + "." + name.LocalName);
            // The stand-in first, then the loaded assemblies, then those the XAML's assembly references.
            List<Assembly> places = new List<Assembly> { typeof(UIElement).Assembly };
            places.AddRange(AppDomain.CurrentDomain.GetAssemblies());
            foreach (AssemblyName r in home.GetReferencedAssemblies())
            {
                try { places.Add(Assembly.Load(r)); }
                catch (IOException) { }
            }
            foreach (Assembly a in places)
                foreach (string full in candidates)
                    if ((t = a.GetType(full)) != null)
                    {
                        types[key] = t;
                        return t;
                    }
            throw Error(at, "unknown element type " + name.LocalName + " in " + ns);
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetIndexParameters().Length == 0);
                if (p != null)
                    return p;
            }
            return null;
        }

        private object Coerce(object value, Type type, XObject at)
        {
            if (value == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            Type u = Nullable.GetUnderlyingType(type) ?? type;
            if (u.IsInstanceOfType(value))
                return value;
            if (value is string)
                return ConvertString((string)value, type, at);
            if (value is Color && typeof(Brush).IsAssignableFrom(type) && type.IsAssignableFrom(typeof(SolidColorBrush)))
                return new SolidColorBrush((Color)value);
            if (value is IConvertible && (u.IsPrimitive || u == typeof(decimal)))
                return Convert.ChangeType(value, u, CultureInfo.InvariantCulture);
            throw Error(at, value.GetType().Name + " cannot be given as " + type.Name);
        }

        private static double[] Numbers(string s)
        {
            return s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>An attribute's text as a value of the property's type.</summary>
        private object ConvertString(string s, Type type, XObject at)
        {
            try
            {
                Type t = Nullable.GetUnderlyingType(type) ?? type;
                s = s.Trim();
                if (t == typeof(string) || t == typeof(object))
                    return s;
                if (t.IsEnum)
                    return Enum.Parse(t, s, true);
                if (t.IsPrimitive)
                    return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
                if (t == typeof(Thickness))
                {
                    double[] n = Numbers(s);
                    // Only one or four numbers are read. A two-number value such as "4,8" fails
                    // here with a XamlParseException. Silverlight reads it as left and right 4,
                    // top and bottom 8.
                    return n.Length == 1 ? new Thickness(n[0]) : new Thickness(n[0], n[1], n[2], n[3]);
                }
                if (t == typeof(GridLength))
                {
                    if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase))
                        return GridLength.Auto;
                    if (s.EndsWith("*"))
                        return new GridLength(s.Length == 1 ? 1 : double.Parse(s.Substring(0, s.Length - 1), NumberStyles.Float, CultureInfo.InvariantCulture), GridUnitType.Star);
                    return new GridLength(double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture));
                }
                if (t == typeof(Color))
                    return ParseColor(s);
                if (t.IsAssignableFrom(typeof(SolidColorBrush)))
                    return new SolidColorBrush(ParseColor(s));
                if (t == typeof(Point))
                {
                    double[] n = Numbers(s);
                    return new Point(n[0], n[1]);
                }
                if (t == typeof(Rect))
                {
                    double[] n = Numbers(s);
                    return new Rect(n[0], n[1], n[2], n[3]);
                }
            }
            catch (Exception ex) when (!(ex is XamlParseException))
            {
                throw Error(at, "\"" + s + "\" is not a " + type.Name, ex);
            }
            throw Error(at, "\"" + s + "\" cannot be read as a " + type.Name);
        }

        private static Color ParseColor(string s)
        {
            if (s.StartsWith("#"))
            {
                // The hex digits are read as ARGB. A six-digit "#1BA1E2" therefore gets alpha 0
                // here, while Silverlight treats #RRGGBB as opaque.
                uint v = uint.Parse(s.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            PropertyInfo p = typeof(Colors).GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (p == null)
                throw new FormatException("no colour named " + s);
            return (Color)p.GetValue(null);
        }
    }
}
