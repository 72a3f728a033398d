// Stand-in for the phone's IsolatedStorageSettings: the application's settings dictionary, saved
// to a file in .NET's own isolated store (IsolatedStorageFile.GetUserStoreForApplication()).
// Values are kept as text with their type name; the app stores bool, int and the like.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace System.IO.IsolatedStorage
{
    public sealed partial class IsolatedStorageSettings : IDictionary<string, object>
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>Read from the store on first use, as on the phone.</summary>
        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null)
                {
                    applicationSettings = new IsolatedStorageSettings();
                    applicationSettings.Load();
                }
                return applicationSettings;
            }
        }

        /// <summary>Drops what was read, so the next use reads the store again (a new start of the app).</summary>
        internal static void Forget() { applicationSettings = null; }

        private IsolatedStorageSettings() { }

        private void Load()
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.FileExists(FileName))
                return;
            using (StreamReader r = new StreamReader(store.OpenFile(FileName, FileMode.Open, FileAccess.Read)))
            {
                string line;
                while ((line = r.ReadLine()) != null)
                {
                    string[] p = line.Split(new[] { '\t' }, 3);
                    if (p.Length < 3) continue;
                    Type t = Type.GetType(p[1]);
                    string text = Uri.UnescapeDataString(p[2]);
                    values[Uri.UnescapeDataString(p[0])] = t.IsEnum ? Enum.Parse(t, text) : Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
                }
            }
        }

        public void Save()
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            using (StreamWriter w = new StreamWriter(store.OpenFile(FileName, FileMode.Create, FileAccess.Write)))
                foreach (KeyValuePair<string, object> kv in values)
                {
                    if (kv.Value == null) continue;
                    if (!(kv.Value is IConvertible))
                        throw new InvalidOperationException("The setting " + kv.Key + " of type " + kv.Value.GetType() + " cannot be saved here.");
                    string text = Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                    Type t = kv.Value.GetType();
                    w.WriteLine(Uri.EscapeDataString(kv.Key) + "\t" + (t.Assembly == typeof(object).Assembly ? t.FullName : t.AssemblyQualifiedName) + "\t" + Uri.EscapeDataString(text));
                }
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object o;
            if (values.TryGetValue(key, out o) && o is T)
            {
                value = (T)o;
                return true;
            }
            value = default(T);
            return false;
        }

        public bool Contains(string key) { return values.ContainsKey(key); }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public void Add(string key, object value) { values.Add(key, value); }
        public bool Remove(string key) { return values.Remove(key); }
        public void Clear() { values.Clear(); }
        public int Count { get { return values.Count; } }
        public ICollection<string> Keys { get { return values.Keys; } }
        public ICollection<object> Values { get { return values.Values; } }

        bool IDictionary<string, object>.ContainsKey(string key) { return values.ContainsKey(key); }
        bool IDictionary<string, object>.TryGetValue(string key, out object value) { return values.TryGetValue(key, out value); }
        bool ICollection<KeyValuePair<string, object>>.IsReadOnly { get { return false; } }
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) { values.Add(item.Key, item.Value); }
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) { return ((ICollection<KeyValuePair<string, object>>)values).Contains(item); }
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) { ((ICollection<KeyValuePair<string, object>>)values).CopyTo(array, arrayIndex); }
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) { return ((ICollection<KeyValuePair<string, object>>)values).Remove(item); }
        IEnumerator<KeyValuePair<string, object>> IEnumerable<KeyValuePair<string, object>>.GetEnumerator() { return values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return values.GetEnumerator(); }
    }
}
