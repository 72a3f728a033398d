// Stand-in for the phone's IsolatedStorageSettings: the application's settings dictionary, saved
// to a file in .NET's own isolated store (IsolatedStorageFile.GetUserStoreForApplication()).
// Values are kept as text with their type name; the app stores bool and int.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace System.IO.IsolatedStorage
{
    public sealed partial class IsolatedStorageSettings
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
                    Type t = Type.GetType(p[1]);
                    string text = Uri.UnescapeDataString(p[2]);
                    values[Uri.UnescapeDataString(p[0])] = Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
                }
            }
        }

        public void Save()
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            using (StreamWriter w = new StreamWriter(store.OpenFile(FileName, FileMode.Create, FileAccess.Write)))
                foreach (KeyValuePair<string, object> kv in values)
                    w.WriteLine(Uri.EscapeDataString(kv.Key) + "\t" + kv.Value.GetType().FullName + "\t" + Uri.EscapeDataString(Convert.ToString(kv.Value, CultureInfo.InvariantCulture)));
        }

        public bool Contains(string key) { return values.ContainsKey(key); }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }
    }
}
